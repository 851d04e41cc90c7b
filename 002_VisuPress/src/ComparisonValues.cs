/*
 * Holds a minimum and a maximum float. Any change to either one pushes the current value of the
 * BindingToTrigger binding back to its source. A listener on that source therefore sees every
 * change to the pair.
 */
using System.Windows;
using System.Windows.Data;

namespace VisuPress
{
	public class ComparisonValues : DependencyObject
	{
		/// <summary>
		/// Both bounds default to 0. Both register the same change callback, so they behave alike.
		/// </summary>
		public static readonly DependencyProperty MaxValueProperty =
			DependencyProperty.Register("MaxValue", typeof(float), typeof(ComparisonValues), new PropertyMetadata(0f, OnValueChanged));

		public static readonly DependencyProperty MinValueProperty =
			DependencyProperty.Register("MinValue", typeof(float), typeof(ComparisonValues), new PropertyMetadata(0f, OnValueChanged));

		public float MaxValue
		{
			get { return (float)GetValue(MaxValueProperty); }
			set { SetValue(MaxValueProperty, value); }
		}

		public float MinValue
		{
			get { return (float)GetValue(MinValueProperty); }
			set { SetValue(MinValueProperty, value); }
		}

		private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// OnValueChanged is registered as a callback on both value properties, so changing
			// MinValue or MaxValue runs it.
			var bindingExpr = BindingOperations.GetBindingExpressionBase((ComparisonValues)d, BindingToTriggerProperty);

			// If BindingToTrigger has no binding, the expression is null and the change has no
			// further effect.
			bindingExpr?.UpdateSource();
		}

		/// <summary>
		/// Binds two-way by default, so the UpdateSource call in OnValueChanged can write back
		/// without setting Mode in XAML.
		/// </summary>
		public static readonly DependencyProperty BindingToTriggerProperty =
			DependencyProperty.Register("BindingToTrigger", typeof(object), typeof(ComparisonValues),
				new FrameworkPropertyMetadata(null,
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public object BindingToTrigger
		{
			get { return GetValue(BindingToTriggerProperty); }
			set { SetValue(BindingToTriggerProperty, value); }
		}
	}
}
