/*
 * Attaches to a Popup and keeps its VerticalOffset in line with a header height. It closes the
 * popup when its owner window moves, changes position or goes inactive, or when the content Border
 * loses focus while StaysOpen is false. OnAttached wires the Border focus handler and an IsOpen
 * change listener. The window message hook is added only once the popup has loaded. IsShown
 * reflects IsOpen and is the flag that the focus and message handlers check.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Microsoft.Xaml.Behaviors;

namespace VisuPress
{
	public class ExtPopupBehavior : Behavior<Popup>
	{
		#region DependencyProperties

		public static readonly DependencyProperty HeaderHeightProperty =
			DependencyProperty.Register("HeaderHeight", typeof(double), typeof(ExtPopupBehavior),
				new FrameworkPropertyMetadata(0d, OnHeaderHeightChanged));

		public static readonly DependencyProperty HeaderDefaultHeightProperty =
			DependencyProperty.Register("HeaderDefaultHeight", typeof(double), typeof(ExtPopupBehavior),
				new FrameworkPropertyMetadata(0d));

		public static readonly DependencyProperty PopupConnectionOffsetProperty =
			DependencyProperty.Register("PopupConnectionOffset", typeof(double), typeof(ExtPopupBehavior),
				new FrameworkPropertyMetadata(0d));

		public double HeaderHeight
		{
			get => (double)GetValue(HeaderHeightProperty);
			set => SetValue(HeaderHeightProperty, value);
		}

		public double HeaderDefaultHeight
		{
			get => (double)GetValue(HeaderDefaultHeightProperty);
			set => SetValue(HeaderDefaultHeightProperty, value);
		}

		public double PopupConnectionOffset
		{
			get => (double)GetValue(PopupConnectionOffsetProperty);
			set => SetValue(PopupConnectionOffsetProperty, value);
		}

		private double InitialOffset
		{
			get => m_InitialOffset;
			set => m_InitialOffset = value;
		}

		public ExtPopupBehavior()
		{
			// Looks up Popup's non-public Reposition method. UpdateVerticalOffset calls it to
			// force a new layout when the offset value does not change.
			updateMethod = typeof(Popup).GetMethod("Reposition", BindingFlags.Instance | BindingFlags.NonPublic);
		}

		#endregion

		#region Overrides
		protected override void OnAttached()
		{
			base.OnAttached();

			AssociatedObject.Loaded += AssociatedObject_Loaded;

			// GetType().Equals matches only a child whose exact type is Border. A class derived
			// from Border is not picked up.
			if (PopupContentBorder == null && (AssociatedObject.Child.GetType().Equals(typeof(Border))))
			{
				PopupContentBorder = AssociatedObject.Child as Border;
				// The Border must be focusable so that IsShown can focus it and a later LostFocus
				// can close the popup.
				PopupContentBorder.Focusable = true;
				// Removing first to avoid multiple subscription.
				PopupContentBorder.LostFocus -= PopUp_LostFocus;
				PopupContentBorder.LostFocus += PopUp_LostFocus;
			}

			// Popup.IsOpen changes are observed through the property descriptor, which routes each
			// change to IsOpenChanged.
			var descriptor = DependencyPropertyDescriptor.FromProperty(Popup.IsOpenProperty, typeof(Popup));
			descriptor.AddValueChanged(AssociatedObject, IsOpenChanged);
		}

		private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
		{
            // Walks from PlacementTarget up to the root and hooks that Window's HWND. If there is
            // no target or no Window root, no hook is added.
            Window parentWindow = GetTopmostParent(this.AssociatedObject.PlacementTarget) as Window;
            if (parentWindow != null)
            {
                WindowInteropHelper wi = new WindowInteropHelper(parentWindow);
                HwndSource HWndSource = HwndSource.FromHwnd(wi.Handle);
                if (HWndSource != null)
                    HWndSource.AddHook(HwndMessageHook);
            }
        }

		private static void OnHeaderHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var popup = d as ExtPopupBehavior;
			if (popup?.AssociatedObject != null && popup.AssociatedObject.PlacementTarget != null)
			{
				if (popup.AssociatedObject.PlacementTarget is FrameworkElement target)
				{
					// Example: with a HeaderHeight of 40 and a target ActualHeight of 30,
					// InitialOffset becomes 10.
					popup.InitialOffset = (double)e.NewValue - target.ActualHeight;
				}

				// The first change away from the default 0 only records InitialOffset.
				// Repositioning happens only on later changes.
				if ((double)e.OldValue != 0)
				{
					popup.UpdateVerticalOffset();
				}
			}
		}
		private double GetPopupHeight()
		{
			if (AssociatedObject.Child is FrameworkElement popupContent)
			{
				return popupContent.ActualHeight;
			}

			throw new InvalidOperationException("Child of Popup is not derived from FrameworkElement");
		}

		private bool m_bIsShown;
		public bool IsShown
		{
			get { return m_bIsShown; }
			set
			{
				// Runs on both opening and closing. Focusing the Border means that focus moving
				// elsewhere later raises PopUp_LostFocus.
				m_bIsShown = value;
				UpdateVerticalOffset();
				if (PopupContentBorder != null)
					PopupContentBorder.Focus();
			}
		}

		private void IsOpenChanged(object sender, EventArgs e)
		{
			if (AssociatedObject.IsOpen)
			{
				IsShown = true;
			}
			else
			{
				IsShown = false;
			}
		}

		private void PopUp_LostFocus(object sender, RoutedEventArgs e)
		{
			if (IsShown)
			{
				if (!AssociatedObject.StaysOpen)
					AssociatedObject.IsOpen = false;
			}
		}

        private const int WM_MOVING = 0x0216;
        private const int WM_SIZING = 0x0214;
        private const int WM_WINDOWPOSCHANGING = 0x0046;
        private const int WM_ACTIVATE = 0x0006;

        enum wm_active_states
        {
            WA_INACTIVE = 0,
            WA_ACTIVE = 1,
            WA_CLICKACTIVE = 2
        }

        private double m_InitialOffset;
        private MethodInfo updateMethod;
        private Border PopupContentBorder;

        private void UpdateVerticalOffset(double diffInHeight = 0)
		{
			var isFocused = AssociatedObject.IsFocused;
			// Example: InitialOffset 10 plus PopupConnectionOffset 5 gives 15. Assigning an equal
			// value would not move the popup, so Reposition is invoked instead.
			double newVerticalOffset = InitialOffset + PopupConnectionOffset + diffInHeight;
			if (AssociatedObject.VerticalOffset == newVerticalOffset)
			{
				updateMethod.Invoke(AssociatedObject, null);
			}
			else
			{
				AssociatedObject.VerticalOffset = newVerticalOffset;
			}
		}

		private DependencyObject GetTopmostParent(DependencyObject element)
		{
			// Uses the visual parent for Visual and Visual3D nodes and the logical parent
			// otherwise. Returns the last non-null ancestor, which is the element itself if it has
			// no parent.
			DependencyObject parent = element;
			DependencyObject prevParent = element;

			while (parent != null)
			{
				prevParent = parent;
				parent = (parent is Visual || parent is Visual3D) ? VisualTreeHelper.GetParent(parent) : LogicalTreeHelper.GetParent(parent);
			}

			return prevParent;
		}

		/// <summary>
		/// The field order must match the Win32 WINDOWPOS layout, because Marshal.PtrToStructure
		/// copies the raw lParam memory into it.
		/// </summary>
		internal struct WINDOWPOS
		{
			public IntPtr hwnd;
			public IntPtr hwndInsertAfter;
			public int x;
			public int y;
			public int cx;
			public int cy;
			public int flags;
		}

		private IntPtr HwndMessageHook(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool bHandled)
		{
            // Because && binds tighter than ||, the WA_INACTIVE test applies only to WM_ACTIVATE.
            if (msg == WM_MOVING || msg == WM_SIZING || msg == WM_WINDOWPOSCHANGING || msg == WM_ACTIVATE && (int)wParam == (int)wm_active_states.WA_INACTIVE)
            {
				if (IsShown)
				{
					if (msg == WM_WINDOWPOSCHANGING && lParam != IntPtr.Zero)
					{
						WINDOWPOS wp = (WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));
						// Flag value 2 is SWP_NOMOVE. The popup closes only when the window's
						// position is actually changing, not when only its size or z-order
						// changes.
						if ((wp.flags & 2) == 0)
							AssociatedObject.IsOpen = false;
					}
					else if (msg == WM_ACTIVATE && (int)wParam == (int)wm_active_states.WA_INACTIVE)
					{
						AssociatedObject.IsOpen = false;
					}
				}
			}

			// bHandled stays false and zero is returned, so the window still processes every
			// message normally.
			return IntPtr.Zero;
			}
		#endregion
	}
}
