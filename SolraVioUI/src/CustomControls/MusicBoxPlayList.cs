/*
 * Defines attached properties that XAML can set on any UIElement to give a playlist pop-up a
 * width, a height and a stays-open flag. Each is read and written through static Get and Set
 * methods over the element's property store.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SolraVio.UI.CustomControls
{
	public class MusicBoxPlayList
	{
		/// <summary>
		/// Registered as attached with a default of 0. AffectsRender asks WPF to re-render the
		/// element when the value changes.
		/// </summary>
		public static readonly DependencyProperty PopUpWidthProperty = DependencyProperty.RegisterAttached("PopUpWidth", typeof(Double), typeof(MusicBoxPlayList), new FrameworkPropertyMetadata((Double)0, FrameworkPropertyMetadataOptions.AffectsRender));
		public static void SetPopUpWidth(UIElement element, Double value)
		{
			element.SetValue(PopUpWidthProperty, value);
		}
		public static Double GetPopUpWidth(UIElement element, Double value)
		{
			return (Double)element.GetValue(PopUpWidthProperty);
		}

		/// <summary>
		/// Same registration as the width: a double that defaults to 0 and affects rendering.
		/// </summary>
		public static readonly DependencyProperty PopUpHeightProperty = DependencyProperty.RegisterAttached("PopUpHeight", typeof(Double), typeof(MusicBoxPlayList), new FrameworkPropertyMetadata((Double)0, FrameworkPropertyMetadataOptions.AffectsRender));
		public static void SetPopUpHeight(UIElement element, Double value)
		{
			element.SetValue(PopUpHeightProperty, value);
		}
		public static Double GetPopUpHeight(UIElement element, Double value)
		{
			return (Double)element.GetValue(PopUpHeightProperty);
		}

		/// <summary>
		/// A Boolean that defaults to false until an element sets it.
		/// </summary>
		public static readonly DependencyProperty PopUpStaysOpenProperty = DependencyProperty.RegisterAttached("PopUpStaysOpen", typeof(Boolean), typeof(MusicBoxPlayList), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
		public static void SetPopUpStaysOpen(UIElement element, Boolean value)
		{
			element.SetValue(PopUpStaysOpenProperty, value);
		}
		public static Boolean GetPopUpStaysOpen(UIElement element)
		{
			return (Boolean)element.GetValue(PopUpStaysOpenProperty);
		}
	}
}
