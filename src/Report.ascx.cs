/*
 * The user control shows one named table from a caller-supplied DataSet in a paged grid, after
 * listing the selected server names in a label joined by commas. On every load and every page
 * change, DatabindGridView chooses a fixed column set by the exact table name and builds those
 * columns only on the first request or after an empty-range notice. It then binds the table's
 * default view. When the table has no rows, the report columns give way to a single notice column,
 * and a ViewState flag makes the next postback rebuild them. ReportDataSet, ReportTableName and
 * ServerName must all be set before the control loads.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using System.Collections.Generic;

namespace AEWebReports
{
    /// <summary>
    /// This code behaind file is used to create GridView with Pager user control
    /// According to the requirement we bind data to GridView and create columns
    /// </summary>
    public partial class Report : System.Web.UI.UserControl
    {
        /// <summary>
        /// Dataset used to bind date to gridview
        /// </summary>
        public DataSet ReportDataSet { get; set; }
        /// <summary>
        /// It store servers names which will be displayed on a report page
        /// </summary>
        public List<string> ServerName { get; set; }
        /// <summary>
        /// Name of the data table in the dataset which is displayed in the report
        /// </summary>
        public string ReportTableName { get; set; }

        /// <summary>
        /// This function get called when page is load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            //This function displays servers names on a report page
            AddServerName();
            //This function binds data to GridView
            DatabindGridView(ReportDataSet, ReportTableName);
           
        }
        /// <summary>
        /// This function displays all the selected server names on report page
        /// </summary>
        private void AddServerName()
        {
            // Label text is restored from view state on postback, so it is cleared first;
            // otherwise each load would append the names a second time.
            lblServer.Text = "";
            // count holds the 1-based position of the current name, so a comma follows every name
            // but the last.
            int count = 0;
            foreach (string serName in ServerName)
            {
                count++;
                lblServer.Text += serName;
                // Worked example: for ["A","B","C"] the counts 1 and 2 add commas and count 3 does
                // not, giving "A,B,C"; a single name gets no comma, and an empty list leaves the
                // label empty.
                if (count < ServerName.Count)
                {
                    lblServer.Text += ",";
                }
            }
           
        }
        /// <summary>
        /// This function get called when we reach on next pages
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void GridView_PageIndexChanging(Object sender, GridViewPageEventArgs e)
        {
            // Postback events run after Page_Load, which has already bound the grid with the old
            // page index, so the new index is set here and the grid is bound again to show the
            // requested page.
            GridViewWithPager.PageIndex = e.NewPageIndex;
            // IsPostBack is true here, so this call reuses the columns built earlier in the
            // request unless that earlier bind set the NoData flag again.
            DatabindGridView(ReportDataSet, ReportTableName); 
        }

        /// <summary>
        /// This function binds data to gridview
        /// </summary>
        /// <param name="ds">Dataset</param>
        /// <param name="tableName">Data table name which data is available in dataset</param>
        /// <returns>True if data is available otherwise false.</returns>
        private bool DatabindGridView(DataSet ds, string tableName)
        { 
            //Not to recreate the columns on PostBack when data population to GridView varies depending on the events raised .
            // The empty-range notice left only its own column, so the report's are built again.
            if (!IsPostBack || ViewState["NoData"] != null)
            {
                // Drops the single notice column that view state restores after an empty result,
                // so only the report's own columns are present once the branch below adds them.
                GridViewWithPager.Columns.Clear();
                // The flag is removed before building and is set again only if this bind again
                // finds no rows.
                ViewState.Remove("NoData");
                //for file header report
                if (tableName.Equals("addToCCLFiles"))
                {
                    // Columns are added in code on first load or after the empty-range notice, and
                    // are kept across postbacks, so adding them again would duplicate every column.
                    BoundField field1 = new BoundField();
                    // Each DataField must name a column of the bound table, because a BoundField
                    // whose field is missing from the data source raises an error at DataBind.
                    field1.DataField = "TimeStamp";
                    field1.HeaderText = "Time Stamp";
                    field1.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    BoundField field2 = new BoundField();
                    field2.DataField = "FileName";
                    field2.HeaderText = "File Name";
                    field2.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    HyperLinkField field5 = new HyperLinkField();
                    // The format string's indices follow this array, so {0} takes the row's
                    // FileName and {1} its Hash; the table needs both columns even though only
                    // Hash is shown as the link text.
                    field5.DataNavigateUrlFields = new string[] { "FileName", "Hash" };
                    field5.DataNavigateUrlFormatString = "http://upd.vendorlabs.example/req/FCCRedirector.aspx?id=500&q=FH%3D{1}%26FN%3D{0}";
                    field5.DataTextField = "Hash";
                    field5.HeaderText = "Hash";
                    
                    // _blank opens the link in a new browser window or tab and leaves the report
                    // page in place.
                    field5.Target = "_blank";
                    field5.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    
                    BoundField field7 = new BoundField();
                    field7.DataField = "ComputerName";
                    field7.HeaderText = "Computer Name";
                    field7.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
                    

                    BoundField field6 = new BoundField();
                    // This report binds a column named User, while the local control report binds
                    // UserName, so the column names follow each table, not a shared scheme.
                    field6.DataField = "User";
                    field6.HeaderText = "User";
                    field6.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    // Display order follows these Add calls, not the variable names: time, file,
                    // hash link, computer, user.
                    GridViewWithPager.Columns.Add(field1);
                    GridViewWithPager.Columns.Add(field2);
                    GridViewWithPager.Columns.Add(field5);                    
                    GridViewWithPager.Columns.Add(field7);
                    GridViewWithPager.Columns.Add(field6);

                }
                //for activity report
                else if (tableName.Equals("activityReport"))
                {
                    // Activity rows bind EventID and Description and have no file, hash or link
                    // columns.
                    BoundField field1 = new BoundField();
                    field1.DataField = "TimeStamp";
                    field1.HeaderText = "Time Stamp";
                    field1.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    BoundField field2 = new BoundField();
                    field2.DataField = "ComputerName";
                    field2.HeaderText = "Machine Info";
                    field2.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    BoundField field3 = new BoundField();
                    field3.DataField = "User";
                    field3.HeaderText = "User Info";
                    field3.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    BoundField field4 = new BoundField();
                    field4.DataField = "EventID";
                    field4.HeaderText = "Event ID";
                    field4.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    BoundField field5 = new BoundField();
                    field5.DataField = "Description";
                    field5.HeaderText = "Description";
                    field5.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    GridViewWithPager.Columns.Add(field1);
                    GridViewWithPager.Columns.Add(field2);
                    GridViewWithPager.Columns.Add(field3);
                    GridViewWithPager.Columns.Add(field4);
                    GridViewWithPager.Columns.Add(field5);

                    // Both server labels are hidden only on a request that builds columns; the
                    // code shown never sets them visible again.
                    lblServer.Visible = false;
                    lblServerName.Visible = false;
                }
                //for files report
                else if (tableName.Equals("tempExecutionMode"))
                {
                    BoundField field1 = new BoundField();
                    field1.DataField = "TimeStamp";
                    field1.HeaderText = "Time Stamp";
                    field1.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    BoundField field2 = new BoundField();
                    // The visible File Name column binds FilePath, but the hash link below still
                    // reads FileName, so this table must carry both columns.
                    field2.DataField = "FilePath";
                    field2.HeaderText = "File Name";
                    field2.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    HyperLinkField field5 = new HyperLinkField();
                    field5.DataNavigateUrlFields = new string[] { "FileName", "Hash" };
                    field5.DataNavigateUrlFormatString = "http://upd.vendorlabs.example/req/FCCRedirector.aspx?id=500&q=FH%3D{1}%26FN%3D{0}";
                    field5.DataTextField = "Hash";
                    // Same link format as the other hash columns; only the header text differs.
                    field5.HeaderText = "SHA1 Hash";
                   
                    field5.Target = "_blank";
                    field5.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
                   

                    BoundField field7 = new BoundField();
                    field7.DataField = "ComputerName";
                    field7.HeaderText = "Workstation Name";
                    field7.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    // This report has four columns and no user column.
                    GridViewWithPager.Columns.Add(field1);
                    GridViewWithPager.Columns.Add(field2);
                    GridViewWithPager.Columns.Add(field5);                    
                    GridViewWithPager.Columns.Add(field7);
                    

                }
                //for the most blocked machine report
                else if (tableName.Equals("mostBlockedMachines"))
                {

                    // This report is keyed by machine: WorkstationName, ViolationCount, and a
                    // TimeStamp shown as the last violation.
                    BoundField field7 = new BoundField();
                    field7.DataField = "WorkstationName";
                    field7.HeaderText = "Machine name";
                    field7.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    BoundField field8 = new BoundField();
                    field8.DataField = "ViolationCount";
                    field8.HeaderText = "Violations count";
                    field8.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    BoundField field9 = new BoundField();
                    field9.DataField = "TimeStamp";
                    field9.HeaderText = "Last violation";
                    field9.ItemStyle.HorizontalAlign = HorizontalAlign.Left;


                    GridViewWithPager.Columns.Add(field7);
                    GridViewWithPager.Columns.Add(field8);
                    GridViewWithPager.Columns.Add(field9);

                    // Relabels the heading beside lblServer, so the joined ServerName values
                    // appear under "Total Violations:" for this report.
                    lblServerName.Text = "Total Violations:";
                }
                //for Local control report
                else if (tableName.Equals("addToLocalControlList"))
                {
                    // These seven DataField names match LocalControlListInfo's properties one to
                    // one.
                    BoundField field9 = new BoundField();
                    field9.DataField = "UserName";
                    field9.HeaderText = "User Name";
                    field9.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    BoundField field2 = new BoundField();
                    field2.DataField = "TimeStamp";
                    field2.HeaderText = "Time Stamp";
                    field2.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    BoundField field3 = new BoundField();
                    field3.DataField = "WorkstationName";
                    field3.HeaderText = "Workstation Name";
                    field3.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    BoundField field4 = new BoundField();
                    field4.DataField = "FileName";
                    field4.HeaderText = "File Name";
                    field4.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    BoundField field5 = new BoundField();
                    field5.DataField = "AEAction";
                    field5.HeaderText = "AE Action";
                    field5.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    BoundField field6 = new BoundField();
                    field6.DataField = "Path";
                    field6.HeaderText = "Path";
                    field6.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    // Hash link built the same way as in the other reports, placed last, after
                    // Path.
                    HyperLinkField field7 = new HyperLinkField();
                    field7.DataNavigateUrlFields = new string[] { "FileName", "Hash" };
                    field7.DataNavigateUrlFormatString = "http://upd.vendorlabs.example/req/FCCRedirector.aspx?id=500&q=FH%3D{1}%26FN%3D{0}";
                    field7.DataTextField = "Hash";
                    field7.HeaderText = "Hash";
                    
                    field7.Target = "_blank";
                    field7.ItemStyle.HorizontalAlign = HorizontalAlign.Left;


                    // Display order: user, time, workstation, file, action, path, hash link.
                    GridViewWithPager.Columns.Add(field9);
                    GridViewWithPager.Columns.Add(field2);
                    GridViewWithPager.Columns.Add(field3);
                    GridViewWithPager.Columns.Add(field4);
                    GridViewWithPager.Columns.Add(field5);
                    GridViewWithPager.Columns.Add(field6);
                    GridViewWithPager.Columns.Add(field7);

                }
                //for most violated programs
                else if (tableName.Equals("mostVoilatedPrograms"))
                {

                    // The table name is matched with this exact spelling, so the caller must pass
                    // ReportTableName spelled the same way to get these columns.
                    BoundField field10 = new BoundField();
                    field10.DataField = "ProgramName";
                    field10.HeaderText = "Program Name";
                    field10.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    BoundField field11 = new BoundField();
                    field11.DataField = "ViolationCount";
                    field11.HeaderText = "Violations Count";
                    field11.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    BoundField field12 = new BoundField();
                    field12.DataField = "LastViolation";
                    field12.HeaderText = "Last Violation";
                    field12.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    GridViewWithPager.Columns.Add(field10);
                    GridViewWithPager.Columns.Add(field11);
                    GridViewWithPager.Columns.Add(field12);
                    // Same relabeling of the heading as in the machine report.
                    lblServerName.Text = "Total Violations:";
                }
                else
                {
                    // Equals compares exactly and case-sensitively, so any name not matched above,
                    // including a differently cased one, gets these publisher columns.
                    BoundField field1 = new BoundField();
                    field1.DataField = "TimeStamp";
                    field1.HeaderText = "Time Stamp";
                    field1.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    BoundField field2 = new BoundField();
                    field2.DataField = "PublisherName";
                    field2.HeaderText = "Publisher Name";
                    field2.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    BoundField field3 = new BoundField();
                    field3.DataField = "SerialNumber";
                    field3.HeaderText = "Serial Number";
                    field3.ItemStyle.HorizontalAlign = HorizontalAlign.Left;


                    BoundField field4 = new BoundField();
                    field4.DataField = "ComputerName";
                    field4.HeaderText = "Computer Name";
                    field4.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    BoundField field6 = new BoundField();
                    field6.DataField = "User";
                    field6.HeaderText = "User";
                    field6.ItemStyle.HorizontalAlign = HorizontalAlign.Left;

                    // Display order: time, publisher, serial number, computer, user.
                    GridViewWithPager.Columns.Add(field1);
                    GridViewWithPager.Columns.Add(field2);
                    GridViewWithPager.Columns.Add(field3);
                    GridViewWithPager.Columns.Add(field4);
                    GridViewWithPager.Columns.Add(field6);
                   

                }
            }

            // The DataTableCollection indexer returns null for an unknown name; the grid is then
            // not bound in this call and false is returned.
            if (ds.Tables[tableName] != null)
            {
                // Set only in the empty case, so the header-hiding and bold styling after DataBind
                // apply to the notice alone.
                bool isNoData = false;
                //if there is no data for selected time range
                if (ds.Tables[tableName].Rows != null && ds.Tables[tableName].Rows.Count == 0)
                {
                    // The report columns are dropped so only the notice column is shown; the next
                    // postback of this control builds them again.
                    GridViewWithPager.Columns.Clear();
                    // Tells the next postback to rebuild the report columns, since they have just
                    // been cleared.
                    ViewState["NoData"] = true;

                    // A throwaway table with one column and one row holds the notice text, so the
                    // grid can show it through its normal binding.
                    DataSet dataSet = new DataSet();
                    dataSet.DataSetName = "BlankReport";
                    DataTable dataTable = dataSet.Tables.Add("blankReport");
                    dataTable.Columns.Add("NoData");

                    dataTable.Rows.Add("There is no data available for selected date range.");
                    // Empty HeaderText leaves the header cell blank; the header row is hidden
                    // outright after binding.
                    BoundField field0 = new BoundField();
                    field0.DataField = "NoData";
                    field0.HeaderText = "";
                    field0.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
                    GridViewWithPager.Columns.Add(field0);
                    GridViewWithPager.DataSource = dataTable.DefaultView;
                    isNoData = true;
                }
                else
                {
                    // Binds the table through its default view; no filter or sort is set on that
                    // view here.
                    GridViewWithPager.DataSource = ds.Tables[tableName].DefaultView;  
                }

                
                
                ReportData reportDataObj = new ReportData();
                reportDataObj.ReportDataTable = ds.Tables[tableName];              
                // Session receives the real report table even when it is empty, never the notice
                // table, so readers of ReportDataTable see the actual result.
                Session["ReportDataTable"] = ds.Tables[tableName];
                // DataBind must follow setting both the columns and DataSource, and HeaderRow is
                // available only after it runs.
                GridViewWithPager.DataBind();

                if (isNoData)
                {
                    // The header would hold only the blank notice heading, so it is hidden along
                    // with the border, leaving the message as a single bold line.
                    GridViewWithPager.HeaderRow.Visible = false;
                    GridViewWithPager.BorderStyle = BorderStyle.None;
                    GridViewWithPager.RowStyle.Font.Bold = true;
                }
                // True means the named table existed, whether it had rows or the notice was shown
                // in its place.
                return true;
            }
            // Reached only when the DataSet has no table with the given name.
            return false;
           
        }
    }
}
