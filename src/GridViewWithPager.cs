using System.Web.UI.WebControls;

namespace GridViewWithPager
{
    /// <summary>
    /// A GridView that shows its rows a page at a time; the page that holds it handles
    /// PageIndexChanging and rebinds.
    /// </summary>
    public class GridViewWithPager : GridView
    {
        public GridViewWithPager()
        {
            AllowPaging = true;
        }
    }
}
