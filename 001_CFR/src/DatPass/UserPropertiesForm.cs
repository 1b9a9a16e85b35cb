using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Drawing;
using System.Windows.Forms;

using CFR;

namespace DatPass
{
  /// <summary>
  /// Adds a user (UserName null) or changes the group of one. A new user has an empty password,
  /// which the user sets at the first login.
  /// </summary>
  class UserPropertiesForm : Form
  {
    private CFRDataBase CFRDB;
    private String UserName;
    private List<KeyValuePair<Int32, String>> Groups;

    private TextBox UserNameTextBox;
    private ComboBox GroupComboBox;
    private Button OKButton;
    private Button CancelFormButton;

    public UserPropertiesForm( String UserName )
    {
      CFRDB = CFRSettingsFile.CFRDB;
      this.UserName = UserName;

      InitializeComponent();

      Icon = CFRSettingsFile.SoftwareIcon;
      Groups = CFRDB.GetGroups();
      foreach( KeyValuePair<Int32, String> Group in Groups )
        GroupComboBox.Items.Add( Group.Value );

      if( UserName == null )
      {
        Text = "New user";
        if( GroupComboBox.Items.Count > 0 )
          GroupComboBox.SelectedIndex = 0;
      }
      else
      {
        Text = "User properties";
        UserNameTextBox.Text = UserName;
        UserNameTextBox.ReadOnly = true;
        foreach( UserGroupStruct UserGroupItem in CFRDB.GetUserGroupTable() )
          if( UserGroupItem.UserName == UserName )
            GroupComboBox.SelectedItem = UserGroupItem.GroupName;
      }
    }

    /// <summary>
    /// The name typed for a new user, as the administration list shows it.
    /// </summary>
    public String NewUserNameString
    {
      get { return UserNameTextBox.Text.Trim(); }
    }

    private void OKButton_Click( object sender, EventArgs e )
    {
      String Name = NewUserNameString;
      if( GroupComboBox.SelectedIndex < 0 )
        return;
      Int32 GroupIndex = Groups[GroupComboBox.SelectedIndex].Key;

      try
      {
        OdbcCommand Command;
        if( UserName == null )
        {
          if( Name.Length < CFRSettingsFile.DatPassSettings.UserIDMinimumLength )
          {
            MessageBox.Show( "The user name must have at least " + CFRSettingsFile.DatPassSettings.UserIDMinimumLength + " characters.", CFRSettingsFile.ProductName );
            return;
          }
          if( !CFRSettingsFile.ValidateString( Name ) )
            return;
          foreach( UserGroupStruct UserGroupItem in CFRDB.GetUserGroupTable() )
            if( UserGroupItem.UserName == Name )
            {
              MessageBox.Show( "The user '" + Name + "' already exists.", CFRSettingsFile.ProductName );
              return;
            }
          Command = new OdbcCommand( "INSERT INTO UsersTable (UserName, Password, GroupIndex, IsActive) VALUES (?, '', ?, 1)", CFRDB.DataBaseConnection );
          Command.Parameters.Add( "UserName", OdbcType.VarChar ).Value = Name;
          Command.Parameters.Add( "GroupIndex", OdbcType.Int ).Value = GroupIndex;
        }
        else
        {
          Command = new OdbcCommand( "UPDATE UsersTable SET GroupIndex = ? WHERE UserName = ?", CFRDB.DataBaseConnection );
          Command.Parameters.Add( "GroupIndex", OdbcType.Int ).Value = GroupIndex;
          Command.Parameters.Add( "UserName", OdbcType.VarChar ).Value = UserName;
        }
        using( Command )
          Command.ExecuteNonQuery();
        DialogResult = DialogResult.OK;
      }
      catch( Exception EX )
      {
        MessageBox.Show( EX.Message, CFRSettingsFile.ProductName );
      }
    }

    private void InitializeComponent()
    {
      Label UserNameLabel = new Label();
      Label GroupLabel = new Label();
      this.UserNameTextBox = new TextBox();
      this.GroupComboBox = new ComboBox();
      this.OKButton = new Button();
      this.CancelFormButton = new Button();
      this.SuspendLayout();
      UserNameLabel.Text = "User name:";
      UserNameLabel.SetBounds( 12, 15, 90, 20 );
      this.UserNameTextBox.SetBounds( 105, 12, 200, 22 );
      this.UserNameTextBox.Name = "UserNameTextBox";
      GroupLabel.Text = "Group:";
      GroupLabel.SetBounds( 12, 45, 90, 20 );
      this.GroupComboBox.SetBounds( 105, 42, 200, 22 );
      this.GroupComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      this.GroupComboBox.Name = "GroupComboBox";
      this.OKButton.Text = "OK";
      this.OKButton.SetBounds( 149, 80, 75, 25 );
      this.OKButton.Name = "OKButton";
      this.OKButton.Click += new EventHandler( this.OKButton_Click );
      this.CancelFormButton.Text = "Cancel";
      this.CancelFormButton.SetBounds( 230, 80, 75, 25 );
      this.CancelFormButton.DialogResult = DialogResult.Cancel;
      this.AcceptButton = this.OKButton;
      this.CancelButton = this.CancelFormButton;
      this.ClientSize = new Size( 320, 117 );
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = this.MinimizeBox = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Controls.AddRange( new Control[] { UserNameLabel, this.UserNameTextBox, GroupLabel, this.GroupComboBox, this.OKButton, this.CancelFormButton } );
      this.Name = "UserPropertiesForm";
      this.ResumeLayout( false );
    }
  }
}
