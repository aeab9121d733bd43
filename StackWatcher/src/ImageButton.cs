/*
 * Defines an attached Image property that XAML can set on any element, such as a button, to carry
 * an ImageSource. It is read and written through the static GetImage and SetImage pair.
 */
using System.Windows; 
using System.Windows.Media;

namespace StackWatcher
{
    /// <summary>
    /// Provides a way to add images to buttons via XAML attributes
    /// </summary>
    public class ImageButton
    {
        #region Dependency Objects

        /// <summary>
        /// Registered as attached with ImageButton as its owner, so markup writes it as
        /// ImageButton.Image. Its default is null when no image is set.
        /// </summary>
        public static readonly DependencyProperty ImageProperty = DependencyProperty.RegisterAttached(
                                                                  "Image",
                                                                  typeof(ImageSource),
                                                                  typeof(ImageButton),
                                                                  new FrameworkPropertyMetadata((ImageSource)null));

        /// <summary>
        /// Together with SetImage, this uses the Get/Set naming that XAML requires to resolve the
        /// attached property.
        /// </summary>
        public static ImageSource GetImage(DependencyObject obj)
        {
            return (ImageSource)obj.GetValue(ImageProperty);
        }

        public static void SetImage(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(ImageProperty, value);
        }

        #endregion
    }
}
