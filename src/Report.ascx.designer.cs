namespace AEWebReports
{
    public partial class Report
    {
        protected global::System.Web.UI.WebControls.Label lblServerName;
        protected global::System.Web.UI.WebControls.Label lblServer;
        protected global::GridViewWithPager.GridViewWithPager GridViewWithPager;
    }
}
