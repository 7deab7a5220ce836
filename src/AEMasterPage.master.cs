/*
 * Shows or hides the add-widget menu according to the "ShowAddWidget" session value that content
 * pages such as HomePage set. It also registers a client startup script that attaches click
 * behaviour to the rendered main menu. Clicking the logo image sends the user to the home page.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace AEWebReports
{
    public class AEMasterPage : System.Web.UI.MasterPage
    {
        protected ContentPlaceHolder head;
        protected HtmlForm form1;
        protected Menu MainMenu;
        protected Menu AddWidgetMenu;
        protected ScriptManager MasterScriptManager;
        protected UpdatePanel MasterUpdatePanel;
        protected ContentPlaceHolder ContentPlaceHolder1;
        protected DropDownList DropDownList_Items;
        protected DropDownList DropDownList1;
        protected Label Label1;

        protected void Page_Load(object sender, EventArgs e)
        {
            // ASP.NET raises the page's Load event before the master's, so a value the content
            // page writes in its own Page_Load is already in the session here. When the key is
            // absent, the menu keeps its markup visibility.
            if (this.Session["ShowAddWidget"] != null)
            {
                string PageName = this.Session["ShowAddWidget"] as string;
                // Only "ReportPage" hides the menu; any other string, including "HomePage", shows
                // it.
                if (PageName == "ReportPage")
                    AddWidgetMenu.Visible = false;
                else
                    AddWidgetMenu.Visible = true;
            }
            // The script uses ClientID because the rendered element id differs from the server id.
            this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(),
                                                      "addClickBehavior",
                                                      "addClickBehavior(document.getElementById('" + MainMenu.ClientID + "'));", true);
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
        }
        protected void ImgAEbeta_Click(object sender, ImageClickEventArgs e)
        {
            this.Response.Redirect("HomePage.aspx");
        }
    }
}
