/*
 * Wraps one object value in a Freezable, so XAML elements outside a visual tree can bind through
 * it. Calling CreateInstanceCore is how Freezable makes copies.
 */
using System.Windows;

namespace VisuPress
{
	/// <summary>
	/// Data binding crossing visual tree boundaries
	/// </summary>
	public class BindingProxy : Freezable
	{
		protected override Freezable CreateInstanceCore()
		{
			return new BindingProxy();
		}

		public object Data
		{
			get { return GetValue(DataProperty); }
			set { SetValue(DataProperty, value); }
		}

		public static readonly DependencyProperty DataProperty =
			DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(0.0f));
	}
}
