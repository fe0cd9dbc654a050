// A stand-in for Telerik's RadGrid, which no package registry serves: only the members that
// Default.aspx and its code use. It shows its DataSource as a plain table whose rows expand into
// the MasterTableView's NestedViewTemplate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public delegate void GridNeedDataSourceEventHandler(object sender, GridNeedDataSourceEventArgs e);

    public delegate void GridCommandEventHandler(object sender, GridCommandEventArgs e);

    public class GridNeedDataSourceEventArgs : EventArgs
    {
    }

    public class GridCommandEventArgs : CommandEventArgs
    {
        public GridCommandEventArgs(GridItem item, string commandName) : base(commandName, null)
        {
            Item = item;
        }

        public GridItem Item { get; }
    }

    public class GridItem : TableRow, INamingContainer
    {
    }

    public class GridEditableItem : GridItem
    {
        internal Hashtable DataKeyValues = new Hashtable();

        public object GetDataKeyValue(string keyName)
        {
            return DataKeyValues[keyName];
        }
    }

    public class GridDataItem : GridEditableItem
    {
        public bool Expanded { get; internal set; }

        public GridNestedViewItem ChildItem { get; internal set; }
    }

    public class GridNestedViewItem : GridItem
    {
        public GridDataItem ParentItem { get; internal set; }
    }

    public class GridTableView
    {
        [TypeConverter(typeof(StringArrayConverter))]
        public string[] DataKeyNames { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridNestedViewItem))]
        public ITemplate NestedViewTemplate { get; set; }
    }

    public class RadGrid : WebControl, IPostBackEventHandler, INamingContainer
    {
        private List<object> data;

        private readonly List<GridDataItem> rows = new List<GridDataItem>();

        public RadGrid() : base(HtmlTextWriterTag.Table)
        {
        }

        public object DataSource { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridTableView MasterTableView { get; } = new GridTableView();

        public event GridNeedDataSourceEventHandler NeedDataSource;

        public event GridCommandEventHandler ItemCommand;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // This stub raises NeedDataSource on every load, postbacks included, unlike Telerik's
            // RadGrid, which raises it on the first load and when it must rebind, and otherwise
            // restores its rows from view state.
            NeedDataSource?.Invoke(this, new GridNeedDataSourceEventArgs());
            data = ((IEnumerable)DataSource).Cast<object>().ToList();
            Bind();
        }

        // The argument is "ExpandCollapse$" and the row's index, as the expand links post it.
        public void RaisePostBackEvent(string eventArgument)
        {
            var parts = eventArgument.Split('$');
            var index = int.Parse(parts[1]);
            ItemCommand?.Invoke(this, new GridCommandEventArgs(rows[index], parts[0]));
            ViewState[parts[1]] = !rows[index].Expanded;
            Bind();
        }

        private void Bind()
        {
            Controls.Clear();
            rows.Clear();
            var header = new GridItem();
            Controls.Add(header);
            if (data.Count == 0)
            {
                header.Cells.Add(new TableCell { Text = "No records to display." });
                return;
            }
            var template = MasterTableView.NestedViewTemplate;
            var properties = TypeDescriptor.GetProperties(data[0]);
            if (template != null)
            {
                header.Cells.Add(new TableHeaderCell());
            }
            foreach (PropertyDescriptor property in properties)
            {
                header.Cells.Add(new TableHeaderCell { Text = property.Name });
            }
            foreach (var dataItem in data)
            {
                var index = rows.Count.ToString();
                var row = new GridDataItem { Expanded = ViewState[index] is true };
                row.ChildItem = new GridNestedViewItem { ParentItem = row };
                foreach (var keyName in MasterTableView.DataKeyNames ?? new string[0])
                {
                    row.DataKeyValues[keyName] = DataBinder.GetPropertyValue(dataItem, keyName);
                }
                if (template != null)
                {
                    var link = Page.ClientScript.GetPostBackClientHyperlink(this, "ExpandCollapse$" + index);
                    row.Cells.Add(new TableCell { Text = "<a href=\"" + link + "\">" + (row.Expanded ? "Collapse" : "Expand") + "</a>" });
                }
                foreach (PropertyDescriptor property in properties)
                {
                    row.Cells.Add(new TableCell { Text = HttpUtility.HtmlEncode(property.GetValue(dataItem)) });
                }
                Controls.Add(row);
                rows.Add(row);
                if (row.Expanded)
                {
                    var cell = new TableCell { ColumnSpan = properties.Count + 1 };
                    row.ChildItem.Cells.Add(cell);
                    Controls.Add(row.ChildItem);
                    template.InstantiateIn(cell);
                }
            }
        }
    }
}
