using System;
using System.Data.Odbc;
using System.Drawing;
using System.Windows.Forms;

using CFR;

namespace DatPass
{
  /// <summary>
  /// Adds a group (GroupName null) or renames one. The Administrator group keeps its name, since
  /// the administration screens find it by that name.
  /// </summary>
  class GroupPropertiesForm : Form
  {
    private CFRDataBase CFRDB;
    private String GroupName;

    private TextBox GroupNameTextBox;
    private Button OKButton;
    private Button CancelFormButton;

    public GroupPropertiesForm( String GroupName )
    {
      CFRDB = CFRSettingsFile.CFRDB;
      this.GroupName = GroupName;

      InitializeComponent();

      Icon = CFRSettingsFile.SoftwareIcon;
      Text = GroupName == null ? "New group" : "Group properties";
      GroupNameTextBox.Text = GroupName ?? "";
      GroupNameTextBox.ReadOnly = ( GroupName == "Administrator" );
    }

    private void OKButton_Click( object sender, EventArgs e )
    {
      String NewName = GroupNameTextBox.Text.Trim();
      if( NewName.Length == 0 || !CFRSettingsFile.ValidateString( NewName ) )
        return;
      if( NewName == GroupName )
      {
        DialogResult = DialogResult.OK;
        return;
      }

      foreach( var Group in CFRDB.GetGroups() )
        if( Group.Value == NewName )
        {
          MessageBox.Show( "The group '" + NewName + "' already exists.", CFRSettingsFile.ProductName );
          return;
        }

      try
      {
        OdbcCommand Command;
        if( GroupName == null )
        {
          Command = new OdbcCommand( "INSERT INTO GroupTable (GroupName) VALUES (?)", CFRDB.DataBaseConnection );
          Command.Parameters.Add( "GroupName", OdbcType.VarChar ).Value = NewName;
        }
        else
        {
          Command = new OdbcCommand( "UPDATE GroupTable SET GroupName = ? WHERE GroupName = ?", CFRDB.DataBaseConnection );
          Command.Parameters.Add( "NewGroupName", OdbcType.VarChar ).Value = NewName;
          Command.Parameters.Add( "GroupName", OdbcType.VarChar ).Value = GroupName;
        }
        using( Command )
          Command.ExecuteNonQuery();
        if( GroupName == null )
          CFRDB.AddActionToDataBase( DataBaseActions.ActionDatPassAddGroup, "", -1, "", "Group name: " + NewName );
        DialogResult = DialogResult.OK;
      }
      catch( Exception EX )
      {
        MessageBox.Show( EX.Message, CFRSettingsFile.ProductName );
      }
    }

    private void InitializeComponent()
    {
      Label GroupNameLabel = new Label();
      this.GroupNameTextBox = new TextBox();
      this.OKButton = new Button();
      this.CancelFormButton = new Button();
      this.SuspendLayout();
      GroupNameLabel.Text = "Group name:";
      GroupNameLabel.SetBounds( 12, 15, 90, 20 );
      this.GroupNameTextBox.SetBounds( 105, 12, 200, 22 );
      this.GroupNameTextBox.Name = "GroupNameTextBox";
      this.OKButton.Text = "OK";
      this.OKButton.SetBounds( 149, 50, 75, 25 );
      this.OKButton.Name = "OKButton";
      this.OKButton.Click += new EventHandler( this.OKButton_Click );
      this.CancelFormButton.Text = "Cancel";
      this.CancelFormButton.SetBounds( 230, 50, 75, 25 );
      this.CancelFormButton.DialogResult = DialogResult.Cancel;
      this.AcceptButton = this.OKButton;
      this.CancelButton = this.CancelFormButton;
      this.ClientSize = new Size( 320, 87 );
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = this.MinimizeBox = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Controls.AddRange( new Control[] { GroupNameLabel, this.GroupNameTextBox, this.OKButton, this.CancelFormButton } );
      this.Name = "GroupPropertiesForm";
      this.ResumeLayout( false );
    }
  }
}
