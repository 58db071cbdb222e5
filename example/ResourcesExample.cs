/*
 * Prints the shipped resource strings from CFRResources, the friendly and product names from
 * GarriFenFR, and the icon's size, then returns 0.
 */
using System;
using MiraTia;

namespace Example
{
    /// <summary>
    /// MiraTia: the shipped resource strings and the product icon.
    /// </summary>
    static class ResourcesExample
    {
        public static int Run()
        {
            Console.WriteLine("APP_TITLE          = " + CFRResources.APP_TITLE);
            // The version is argument {0}. The tests show the text beginning "Version: 5.1", two
            // CRLFs, then "Provides", which prints here as "Version: 1.0 |  | Provides" on a
            // single line.
            Console.WriteLine("AboutDialogText    = " + string.Format(CFRResources.AboutDialogText, "1.0").Replace("\r\n", " | "));
            Console.WriteLine("HELP_ABOUT_TOPIC   = " + CFRResources.HELP_ABOUT_TOPIC + " (" + CFRResources.HELP_ABOUT_PARAM + ")");
            Console.WriteLine("ALFDialogLabelText = " + CFRResources.ALFDialogLabelText);
            Console.WriteLine("RibbonTab          = " + CFRResources.RibbonTabCourierCaption);
            Console.WriteLine("Product            = " + GarriFenFR.GetFriendlyName + " (" + GarriFenFR.GetProductName + ")");
            Console.WriteLine("ProductIcon        = " + CFRResources.ProductIcon.Width + "x" + CFRResources.ProductIcon.Height);
            return 0;
        }
    }
}
