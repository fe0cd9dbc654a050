<%@ Page Language="C#" CodeBehind="Default.aspx.cs" Inherits="Default" %>
<%@ Register Assembly="Telerik.Web.UI" Namespace="Telerik.Web.UI" TagPrefix="telerik" %>
<!DOCTYPE html>
<html>
<body>
    <form runat="server">
        <telerik:RadGrid ID="destinationCodesGrid" runat="server" OnNeedDataSource="destinationCodesGrid_OnNeedDataSource">
            <MasterTableView DataKeyNames="DialID">
                <NestedViewTemplate>
                    <telerik:RadGrid ID="detailsGrid" runat="server" OnNeedDataSource="detailsGrid_OnNeedDataSource" />
                </NestedViewTemplate>
            </MasterTableView>
        </telerik:RadGrid>
    </form>
</body>
</html>
