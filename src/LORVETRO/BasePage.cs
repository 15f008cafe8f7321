/*
 * Declares a base page type with a settable tablet-request flag.
 */
namespace LORVETRO
{
    public class BasePage : System.Web.UI.Page
    {
        public bool IsTabletRequest { get; set; }
    }
}
