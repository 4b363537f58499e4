<%@ Page Language="C#" AutoEventWireup="true" Inherits="Web_Application._Default" %>

<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head>
    <title>Welsavex OCR</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Label ID="Label1" runat="server" Text="Source (BMP or TIFF)" />
        <asp:FileUpload ID="FileUploadSource" runat="server" />
        <br />
        <asp:Label ID="Label2" runat="server" Text="Destination type" />
        <asp:DropDownList ID="DropDownListDestinationType" runat="server">
            <asp:ListItem Value="0">PDF</asp:ListItem>
            <asp:ListItem Value="1">TXT</asp:ListItem>
            <asp:ListItem Value="2">RTF</asp:ListItem>
        </asp:DropDownList>
        <asp:Table ID="Table1" runat="server">
            <asp:TableRow>
                <asp:TableCell>Despeckle</asp:TableCell>
                <asp:TableCell>
                    <asp:DropDownList ID="DropDownListDespeckle" runat="server">
                        <asp:ListItem>0</asp:ListItem>
                        <asp:ListItem>1</asp:ListItem>
                        <asp:ListItem>2</asp:ListItem>
                        <asp:ListItem>3</asp:ListItem>
                        <asp:ListItem>4</asp:ListItem>
                        <asp:ListItem>5</asp:ListItem>
                        <asp:ListItem>6</asp:ListItem>
                        <asp:ListItem>7</asp:ListItem>
                        <asp:ListItem>8</asp:ListItem>
                        <asp:ListItem>9</asp:ListItem>
                    </asp:DropDownList>
                </asp:TableCell>
            </asp:TableRow>
            <asp:TableRow>
                <asp:TableCell><asp:CheckBox ID="CheckBoxAutorotate" runat="server" Text="Autorotate" /></asp:TableCell>
                <asp:TableCell><asp:CheckBox ID="CheckBoxPictures" runat="server" Text="Pictures" /></asp:TableCell>
            </asp:TableRow>
            <asp:TableRow>
                <asp:TableCell><asp:CheckBox ID="CheckBoxTables" runat="server" Text="Tables" /></asp:TableCell>
                <asp:TableCell><asp:CheckBox ID="CheckBoxDeskew" runat="server" Text="Deskew" /></asp:TableCell>
            </asp:TableRow>
            <asp:TableRow>
                <asp:TableCell>Box size</asp:TableCell>
                <asp:TableCell><asp:TextBox ID="TextBoxBoxSize" runat="server" /></asp:TableCell>
            </asp:TableRow>
            <asp:TableRow>
                <asp:TableCell>Binarize</asp:TableCell>
                <asp:TableCell><asp:TextBox ID="TextBoxBinarize" runat="server" /></asp:TableCell>
            </asp:TableRow>
            <asp:TableRow>
                <asp:TableCell>Language</asp:TableCell>
                <asp:TableCell><asp:DropDownList ID="DropDownListLanguage" runat="server" /></asp:TableCell>
            </asp:TableRow>
        </asp:Table>
        <asp:Button ID="ButtonConvert" runat="server" Text="Convert" OnClick="ButtonConvert_Click" />
    </form>
</body>
</html>
