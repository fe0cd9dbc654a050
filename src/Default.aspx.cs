/*
 * Shows dial rows from a LINQ to SQL context in a Telerik RadGrid and, for each expanded row,
 * fills a nested grid with the detail rows whose DialID matches that row's data key. Both grids
 * get their data on demand through NeedDataSource handlers, and each handler opens its own new
 * data context.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using Example;

public partial class Default : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // The handler is attached on every request, postbacks included, because event
        // subscriptions are not kept from one request to the next.
        this.destinationCodesGrid.ItemCommand += destinationCodesGrid_ItemCommand;
    }

    private void destinationCodesGrid_ItemCommand(object source, GridCommandEventArgs e)
    {
        if (e.CommandName == "ExpandCollapse")
        {
            var dialItem = e.Item as GridDataItem;

            if (dialItem.Expanded == false)
            {
                var childItem = dialItem.ChildItem;
                string dialId = Convert.ToString(((GridEditableItem)childItem.ParentItem).GetDataKeyValue("DialID"));
            }
        }
    }

    protected void destinationCodesGrid_OnNeedDataSource(object source, GridNeedDataSourceEventArgs e)
    {
        DataClasses1DataContext ctx = new DataClasses1DataContext();


        destinationCodesGrid.DataSource = from d in ctx.Dials select d;
    }

    protected void detailsGrid_OnNeedDataSource(object source, GridNeedDataSourceEventArgs e)
    {
        DataClasses1DataContext ctx = new DataClasses1DataContext();

        var grid = (RadGrid)source;
        // The details grid sits inside a nested view item, so its naming container leads back to
        // the parent dial row and that row's DialID key.
        var nestedItem = (GridNestedViewItem)grid.NamingContainer;

        string dialId = Convert.ToString(((GridEditableItem)nestedItem.ParentItem).GetDataKeyValue("DialID"));
        var detailsGrid = (RadGrid)nestedItem.FindControl("detailsGrid");

        int dialIdInt = Convert.ToInt32(dialId);

        detailsGrid.DataSource = ctx.DetailTables.Where(dt => dt.DialID == dialIdInt).ToList();
    }
}
