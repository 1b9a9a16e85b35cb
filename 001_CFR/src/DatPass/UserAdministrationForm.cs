/*
 * Shows every user with their group and active state, and lets the user add users, edit them,
 * switch them between active and inactive, or clear their password. The list comes from
 * CFRDB.GetUserGroupTable, while changes made here go through a separately cached copy of
 * UsersTable that LoadUsersTable fills through an ODBC adapter. For each change, FindUser picks
 * the row, the adapter writes it back and the action is logged. Afterwards both the list and the
 * table are reloaded so that later lookups see current data. Button states follow the selection
 * and the group of the selected user.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Data.Odbc;

using CFR;

namespace DatPass
{
  [EditorBrowsable(EditorBrowsableState.Never)]
  [Browsable(false)]
  class UserAdministrationForm : Form
  {
    /// <summary>
    /// Shared database object from CFRSettingsFile; it provides the connection, the user/group
    /// listing, the current user name and the action log.
    /// </summary>
    private CFRDataBase CFRDB;
    private DataTable UsersTable;
    /// <summary>
    /// Created once by LoadUsersTable and reused for refills and write-backs.
    /// </summary>
    private OdbcDataAdapter UsersTableDataAdapter;
    /// <summary>
    /// Row found by the latest FindUser call, or null when neither search matched.
    /// </summary>
    private DataRow UserDataRow;
    /// <summary>
    /// Snapshot returned by GetUserGroupTable that backs the list; the selection handler looks
    /// users up in it to read their active flag.
    /// </summary>
    private List<UserGroupStruct> UserGroupList;

    private IContainer components;
    private Button AddUserButton;
    private Button PropertiesButton;
    private Button DeactivateButton;
    private Button RenewPasswordButton;
    private ListView UsersListView;
    private ImageList imageList1;
    private ColumnHeader UserNameColumn;
    private ColumnHeader GroupNameColumn;
    private ColumnHeader ImageColumn;
    private Button CloseFormButton;

    public UserAdministrationForm()
    {
      CFRDB = CFRSettingsFile.CFRDB;

      InitializeComponent();

      Icon = CFRSettingsFile.SoftwareIcon;
    }

    /// <summary>
    /// Sub-item layout: [0] is empty under ImageColumn, [1] holds the user name and [2] the group
    /// name. Every handler depends on these indices.
    /// </summary>
    private void UpdateUserList()
    {
      ListViewItem ItemList;

      UsersListView.Items.Clear();
      UserGroupList = CFRDB.GetUserGroupTable();

      if( UserGroupList != null )
      {
        foreach( UserGroupStruct UserGroupItem in UserGroupList )
        {
          ItemList = new ListViewItem();
          ItemList.SubItems.Add( UserGroupItem.UserName );
          ItemList.SubItems.Add( UserGroupItem.GroupName );
          // Image 0 is the active-user icon and image 1 the deactivated one, in imageList1 order.
          if( UserGroupItem.UserIsActive )
            ItemList.StateImageIndex = 0;
          else
            ItemList.StateImageIndex = 1;

          UsersListView.Items.Add( ItemList );
        }

        UsersListView.FullRowSelect = true;
      }
    }

    private void UserAdministrationForm_Load( object sender, EventArgs e )
    {
      LoadUsersTable();
      UpdateUserList();
    }

    private void UsersListView_SelectedIndexChanged( object sender, EventArgs e )
    {
      try
      {
        // With no selection there is no user to act on, so the buttons are disabled.
        if( UsersListView.SelectedItems.Count == 0 )
        {
          PropertiesButton.Enabled = DeactivateButton.Enabled = RenewPasswordButton.Enabled = false;
          return;
        }
        // For the Administrator group, Deactivate is always disabled, and Properties and Renew
        // Password are enabled only when the selected user name equals CFRDB.UsersName.
        if( UsersListView.SelectedItems[0].SubItems[2].Text == "Administrator" )
        {
          DeactivateButton.Enabled = false;
          PropertiesButton.Enabled = RenewPasswordButton.Enabled = ( CFRDB.UsersName == UsersListView.SelectedItems[0].SubItems[1].Text );
        }
        else
        {
          if( UserGroupList != null )
          {
            // The user is matched by name in the snapshot. If the name is not found, all three
            // buttons are disabled.
            Int32 UserIndex = UserGroupList.FindIndex( delegate( UserGroupStruct UserGroupItem ) { return ( UserGroupItem.UserName == UsersListView.SelectedItems[0].SubItems[1].Text ); } );

            if( UserIndex >= 0 )
            {
              // The caption comes from MSG1706 for an active user and from MSG1707 for an inactive
              // one.
              if( UserGroupList[UserIndex].UserIsActive )
                DeactivateButton.Text = CFRSettingsFile.DatPassSettings.GetString( "MSG1706" );
              else
                DeactivateButton.Text = CFRSettingsFile.DatPassSettings.GetString( "MSG1707" );

              PropertiesButton.Enabled = DeactivateButton.Enabled = RenewPasswordButton.Enabled = true;
            }
            else
            {
              PropertiesButton.Enabled = DeactivateButton.Enabled = RenewPasswordButton.Enabled = false;
            }
          }
          else
          {
            PropertiesButton.Enabled = DeactivateButton.Enabled = RenewPasswordButton.Enabled = false;
          }
        }
      }
      catch( Exception EX ) { Console.Write( EX.Message ); }
    }

    private void AddUserButton_Click( object sender, EventArgs e )
    {
      UserPropertiesForm PropertiesForm = new UserPropertiesForm( null );

      if( PropertiesForm.ShowDialog() == DialogResult.OK )
      {
        // The action is logged under the name the dialog reports. The table is then reloaded so
        // that FindUser can see the new row.
        CFRDB.AddActionToDataBase( DataBaseActions.ActionAddUser, "", -1, "", "User name: " + PropertiesForm.NewUserNameString );
        UpdateUserList();
        LoadUsersTable();
        PropertiesButton.Enabled = DeactivateButton.Enabled = RenewPasswordButton.Enabled = false;
      }
    }

    private void PropertiesButton_Click( object sender, EventArgs e )
    {
      // Opens the dialog for the selected user name.
      UserPropertiesForm PropertiesForm = new UserPropertiesForm( UsersListView.SelectedItems[0].SubItems[1].Text );

      if( PropertiesForm.ShowDialog() == DialogResult.OK )
      {
        CFRDB.AddActionToDataBase( DataBaseActions.ActionChangeUserProperties, "", -1, "", "User name: " + UsersListView.SelectedItems[0].SubItems[1].Text );
        UpdateUserList();
        LoadUsersTable();
        PropertiesButton.Enabled = DeactivateButton.Enabled = RenewPasswordButton.Enabled = false;
      }
    }

    private void DeactivateButton_Click( object sender, EventArgs e )
    {
      // FindUser reads the cached UsersTable, not the snapshot behind the list.
      FindUser( UsersListView.SelectedItems[0].SubItems[1].Text );
      if( UserDataRow != null )
      {
        // Flips the stored flag, so true becomes false and false becomes true.
        UserDataRow["IsActive"] = !(Boolean)UserDataRow["IsActive"];

        // The command builder derives the UPDATE statement from the adapter's SELECT, and Update
        // writes the changed row back.
        OdbcCommandBuilder builder = new OdbcCommandBuilder( UsersTableDataAdapter );
        UsersTableDataAdapter.UpdateCommand = builder.GetUpdateCommand();
        UsersTableDataAdapter.Update( UsersTable );

        // The log entry is chosen from the value after the flip.
        if( (Boolean)UserDataRow["IsActive"] )
          CFRDB.AddActionToDataBase( DataBaseActions.ActionActivateUser, "", -1, "", "User name: " + UsersListView.SelectedItems[0].SubItems[1].Text );
        else
          CFRDB.AddActionToDataBase( DataBaseActions.ActionDeactivateUser, "", -1, "", "User name: " + UsersListView.SelectedItems[0].SubItems[1].Text );

        UpdateUserList();
        LoadUsersTable();
        PropertiesButton.Enabled = DeactivateButton.Enabled = RenewPasswordButton.Enabled = false;
        // The rebuilt list has nothing selected, so this call keeps the three buttons disabled.
        UsersListView_SelectedIndexChanged( this, new EventArgs() );
      }
    }

    private void RenewPasswordButton_Click( object sender, EventArgs e )
    {
      FindUser( UsersListView.SelectedItems[0].SubItems[1].Text );
      if( UserDataRow != null )
      {
        // Clears the stored Password value, which is then written back and logged in the same way
        // as the IsActive change.
        UserDataRow["Password"] = "";

        OdbcCommandBuilder builder = new OdbcCommandBuilder( UsersTableDataAdapter );
        UsersTableDataAdapter.UpdateCommand = builder.GetUpdateCommand();
        UsersTableDataAdapter.Update( UsersTable );
        CFRDB.AddActionToDataBase( DataBaseActions.ActionChangeUserProperties, "", -1, "", "Password reset, user name: " + UsersListView.SelectedItems[0].SubItems[1].Text );
        // The message places the user name read from the row between MSG1708 and MSG1709.
        String InternetPath = (String)UserDataRow["UserName"];
        String PassAltMessage = CFRSettingsFile.DatPassSettings.GetString( "MSG1708" ) + " " + InternetPath + " " + CFRSettingsFile.DatPassSettings.GetString( "MSG1709" );
        MessageBox.Show( PassAltMessage );
      }
    }

    /// <summary>
    /// The first call builds the adapter and the table, and later calls clear and refill the table
    /// because Fill adds to existing rows. Exceptions are swallowed.
    /// </summary>
    private void LoadUsersTable()
    {
      try
      {
        if( UsersTableDataAdapter != null && UsersTable != null )
        {
          UsersTable.Clear();
          UsersTableDataAdapter.Fill( UsersTable );
        }
        else
        {
          String SelectCommand = "SELECT * From UsersTable";
          OdbcCommand ObdcCommandUsers = new OdbcCommand( SelectCommand, CFRDB.DataBaseConnection );
          UsersTableDataAdapter = new OdbcDataAdapter( SelectCommand, CFRDB.DataBaseConnection );
          UsersTableDataAdapter.SelectCommand = ObdcCommandUsers;
          UsersTable = new DataTable();
          UsersTableDataAdapter.Fill( UsersTable );
        }
      }
      catch( Exception EX ) { }
    }

    private void FindUser( String SearchedUserName )
    {
      try
      {
        UserDataRow = null;
        // Single quotes are doubled for the filter syntax. If no row has the exact name, a second
        // search looks for the name prefixed with "NewNewNew"; for ab this tries 'ab' and then
        // 'NewNewNewab'. The first match is kept.
        String EscapedUserName = ( SearchedUserName ?? "" ).Replace( "'", "''" );
        DataRow[] MyRows = UsersTable.Select( "UserName = '" + EscapedUserName + "'" );

        if( MyRows == null || MyRows.Length < 1 )
          MyRows = UsersTable.Select( "UserName = 'NewNewNew" + EscapedUserName + "'" );

        if( MyRows != null && MyRows.Length > 0 )
          UserDataRow = MyRows[0];
      }
      catch( Exception EX ) { }
    }

    private void CloseFormButton_Click( object sender, EventArgs e )
    {
      Close();
    }

    private void UserAdministrationForm_FormClosing( object sender, FormClosingEventArgs e )
    {
      try
      {
        // Releases the adapter and the table; setting them to null lets a later load rebuild them.
        if( UsersTableDataAdapter != null )
        {
          UsersTableDataAdapter.Dispose();
          UsersTableDataAdapter = null;
        }
        if( UsersTable != null )
        {
          UsersTable.Clear();
          UsersTable.Dispose();
          UsersTable = null;
        }
      }
      catch( Exception EX )
      {
        MessageBox.Show( EX.Message, CFRSettingsFile.ProductName );
      }

    }

    /// <summary>
    /// components owns imageList1, so disposing it frees the image list.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing && ( components != null ) )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    /// <summary>
    /// The three columns, in the order image, user name and group name, match the sub-item indices.
    /// Single selection means SelectedItems[0] is the only selected user.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new Container();
      ComponentResourceManager resources = new ComponentResourceManager( typeof( UserAdministrationForm ) );
      this.AddUserButton = new Button();
      this.PropertiesButton = new Button();
      this.DeactivateButton = new Button();
      this.RenewPasswordButton = new Button();
      this.UsersListView = new ListView();
      this.ImageColumn = new ColumnHeader();
      this.UserNameColumn = new ColumnHeader();
      this.GroupNameColumn = new ColumnHeader();
      this.imageList1 = new ImageList( this.components );
      this.CloseFormButton = new Button();
      this.SuspendLayout();
      // 
      // AddUserButton
      // 
      resources.ApplyResources( this.AddUserButton, "AddUserButton" );
      this.AddUserButton.Name = "AddUserButton";
      this.AddUserButton.UseVisualStyleBackColor = true;
      this.AddUserButton.Click += new EventHandler( this.AddUserButton_Click );
      // 
      // PropertiesButton
      // 
      resources.ApplyResources( this.PropertiesButton, "PropertiesButton" );
      this.PropertiesButton.Name = "PropertiesButton";
      this.PropertiesButton.UseVisualStyleBackColor = true;
      this.PropertiesButton.Click += new EventHandler( this.PropertiesButton_Click );
      // 
      // DeactivateButton
      // 
      resources.ApplyResources( this.DeactivateButton, "DeactivateButton" );
      this.DeactivateButton.Name = "DeactivateButton";
      this.DeactivateButton.UseVisualStyleBackColor = true;
      this.DeactivateButton.Click += new EventHandler( this.DeactivateButton_Click );
      // 
      // RenewPasswordButton
      // 
      resources.ApplyResources( this.RenewPasswordButton, "RenewPasswordButton" );
      this.RenewPasswordButton.Name = "RenewPasswordButton";
      this.RenewPasswordButton.UseVisualStyleBackColor = true;
      this.RenewPasswordButton.Click += new EventHandler( this.RenewPasswordButton_Click );
      // 
      // UsersListView
      // 
      this.UsersListView.Columns.AddRange( new ColumnHeader[] { this.ImageColumn, this.UserNameColumn, this.GroupNameColumn } );
      this.UsersListView.LargeImageList = this.imageList1;
      resources.ApplyResources( this.UsersListView, "UsersListView" );
      this.UsersListView.MultiSelect = false;
      this.UsersListView.Name = "UsersListView";
      this.UsersListView.SmallImageList = this.imageList1;
      this.UsersListView.StateImageList = this.imageList1;
      this.UsersListView.UseCompatibleStateImageBehavior = false;
      this.UsersListView.View = View.Details;
      this.UsersListView.SelectedIndexChanged += new EventHandler( this.UsersListView_SelectedIndexChanged );
      // 
      // ImageColumn
      // 
      resources.ApplyResources( this.ImageColumn, "ImageColumn" );
      // 
      // UserNameColumn
      // 
      resources.ApplyResources( this.UserNameColumn, "UserNameColumn" );
      // 
      // GroupNameColumn
      // 
      resources.ApplyResources( this.GroupNameColumn, "GroupNameColumn" );
      // 
      // imageList1
      // 
      this.imageList1.ImageStream = (ImageListStreamer)resources.GetObject( "imageList1.ImageStream" );
      this.imageList1.TransparentColor = Color.Transparent;
      this.imageList1.Images.SetKeyName( 0, "user_icon.ico" );
      this.imageList1.Images.SetKeyName( 1, "user_deact_icon.ico" );
      // 
      // CloseFormButton
      // 
      resources.ApplyResources( this.CloseFormButton, "CloseFormButton" );
      this.CloseFormButton.Name = "CloseFormButton";
      this.CloseFormButton.UseVisualStyleBackColor = true;
      this.CloseFormButton.Click += new EventHandler( this.CloseFormButton_Click );
      // 
      // UserAdministrationForm
      // 
      resources.ApplyResources( this, "$this" );
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add( this.CloseFormButton );
      this.Controls.Add( this.UsersListView );
      this.Controls.Add( this.RenewPasswordButton );
      this.Controls.Add( this.DeactivateButton );
      this.Controls.Add( this.PropertiesButton );
      this.Controls.Add( this.AddUserButton );
      this.Name = "UserAdministrationForm";
      this.Load += new EventHandler( this.UserAdministrationForm_Load );
      this.FormClosing += new FormClosingEventHandler( this.UserAdministrationForm_FormClosing );
      this.ResumeLayout( false );
    }
  }
}
