/*
 * Lists the rows of the database table GroupTable in a list view and lets the user add, edit or
 * delete groups. On Load, LoadGroupTable fills a cached DataTable through an ODBC adapter and
 * UpdateGroupList rebuilds the list from it. Both steps run again after every change so that the
 * list and the table stay in step. Adding and editing go through GroupPropertiesForm, while
 * deletion happens here: FindGroup locates the selected row, the database is asked whether the
 * group is still in use, and the adapter writes the deletion back before the action is logged.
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
  class GroupAdministrationForm : Form
  {
    /// <summary>
    /// Shared database object taken from CFRSettingsFile; it supplies the ODBC connection, the
    /// in-use check and the action log.
    /// </summary>
    private CFRDataBase CFRDB;
    /// <summary>
    /// Cached copy of GroupTable; it is filled by the adapter below and read by UpdateGroupList and
    /// FindGroup.
    /// </summary>
    private DataTable GroupTable;
    /// <summary>
    /// Reused for every refill and write-back, so both go through the same SELECT.
    /// </summary>
    private OdbcDataAdapter GroupTableDataAdapter;
    /// <summary>
    /// Result of the latest FindGroup call, or null when no row matched.
    /// </summary>
    private DataRow GroupDataRow;

    private IContainer components;
    private Button AddGroupButton;
    private Button PropertiesButton;
    private Button RemoveButton;
    private ListView GroupsListView;
    private ImageList imageList1;
    private ColumnHeader GroupNameColumn;
    private ColumnHeader ImageColumn;
    private Button CloseFormButton;

    public GroupAdministrationForm()
    {
      CFRDB = CFRSettingsFile.CFRDB;

      InitializeComponent();

      Icon = CFRSettingsFile.SoftwareIcon;
    }

    /// <summary>
    /// The first call creates the adapter and the table, and later calls only refill them. Any
    /// exception is swallowed, which leaves the table as it was or null.
    /// </summary>
    private void LoadGroupTable()
    {
      try
      {
        if( GroupTableDataAdapter != null && GroupTable != null )
        {
          // Fill adds the fetched rows to whatever the table already holds, so the table is
          // cleared first.
          GroupTable.Clear();
          GroupTableDataAdapter.Fill( GroupTable );
        }
        else
        {
          String SelectCommand = "SELECT * From GroupTable";
          OdbcCommand ObdcCommandUsers = new OdbcCommand( SelectCommand, CFRDB.DataBaseConnection );
          GroupTableDataAdapter = new OdbcDataAdapter( SelectCommand, CFRDB.DataBaseConnection );
          GroupTableDataAdapter.SelectCommand = ObdcCommandUsers;
          GroupTable = new DataTable();
          GroupTableDataAdapter.Fill( GroupTable );
        }
      }
      catch( Exception EX ) { }
    }

    private void UpdateGroupList()
    {
      String GroupName;
      ListViewItem GroupItem;

      GroupsListView.Items.Clear();
      if( GroupTable != null )
      {
        foreach( DataRow Row in GroupTable.Rows )
        {
          // The item is created with empty text, so SubItems[0] sits under ImageColumn and the
          // name lands in SubItems[1], which is where the button handlers read it.
          GroupItem = new ListViewItem();
          if( Row["GroupName"] != null )
          {
            GroupName = (String)Row["GroupName"];
            GroupItem.SubItems.Add( GroupName );
            // State image 0 is the only image in imageList1, the group icon.
            GroupItem.StateImageIndex = 0;
            GroupsListView.Items.Add( GroupItem );
          }
        }
        GroupsListView.FullRowSelect = true;
      }
    }

    private void GroupAdministrationForm_Load( object sender, EventArgs e )
    {
      LoadGroupTable();
      UpdateGroupList();
    }

    private void GroupsListView_SelectedIndexChanged( object sender, EventArgs e )
    {
      // MultiSelect is off, so the count here is either 0 or 1.
      if( GroupsListView.SelectedItems.Count == 1 )
      {
        // A group whose shown name is exactly "Administrator" can have its properties opened but
        // cannot be removed.
        if( GroupsListView.SelectedItems[0].SubItems[1].Text == "Administrator" )
        {
          RemoveButton.Enabled = false;
        }
        else
        {
          RemoveButton.Enabled = true;
        }
        PropertiesButton.Enabled = true;
      }
      else
      {
        RemoveButton.Enabled = PropertiesButton.Enabled = false;
      }
    }

    private void AddGroupButton_Click( object sender, EventArgs e )
    {
      // A null name opens GroupPropertiesForm for a new group, while a name opens it for that
      // existing group.
      GroupPropertiesForm NewGroupDialog = new GroupPropertiesForm( null );

      if( NewGroupDialog.ShowDialog() == DialogResult.OK )
      {
        LoadGroupTable();
        UpdateGroupList();
        // Rebuilding the list drops the selection, so both buttons are disabled to match.
        PropertiesButton.Enabled = RemoveButton.Enabled = false;
      }
    }

    private void PropertiesButton_Click( object sender, EventArgs e )
    {
      // Nothing happens unless a selected item carries a name sub-item.
      if( ( GroupsListView.SelectedItems == null ) || ( GroupsListView.SelectedItems.Count < 1 ) ||
          ( GroupsListView.SelectedItems[0].SubItems == null ) || ( GroupsListView.SelectedItems[0].SubItems.Count < 2 ) )
        return;

      GroupPropertiesForm NewGroupDialog = new GroupPropertiesForm( GroupsListView.SelectedItems[0].SubItems[1].Text );

      if( NewGroupDialog.ShowDialog() == DialogResult.OK )
      {
        LoadGroupTable();
        UpdateGroupList();
        PropertiesButton.Enabled = RemoveButton.Enabled = false;
      }
    }

    private void FindGroup( String SearchedGroupName )
    {
      try
      {
        GroupDataRow = null;
        // Single quotes are doubled for the DataTable filter syntax, so the name ab'c gives the
        // filter GroupName = 'ab''c'. A null name is searched as an empty name, and only the first
        // match is kept.
        DataRow[] MyRows = GroupTable.Select( "GroupName = '" + ( SearchedGroupName ?? "" ).Replace( "'", "''" ) + "'" );

        if( ( MyRows != null ) && ( MyRows.Length > 0 ) )
          GroupDataRow = MyRows[0];
      }
      catch( Exception EX ) { }
    }

    private void CloseFormButton_Click( object sender, EventArgs e )
    {
      Close();
    }

    private void GroupAdministrationForm_FormClosing( object sender, FormClosingEventArgs e )
    {
      try
      {
        // Releases the adapter and the cached table; setting them to null makes a later
        // LoadGroupTable build them again.
        if( ( GroupTableDataAdapter != null ) )
        {
          GroupTableDataAdapter.Dispose();
          GroupTableDataAdapter = null;
        }

        if( GroupTable != null )
        {
          GroupTable.Clear();
          GroupTable.Dispose();
          GroupTable = null;
        }
      }
      catch( Exception EX )
      {
        MessageBox.Show( EX.Message, CFRSettingsFile.ProductName );
      }
    }

    private void RemoveButton_Click( object sender, EventArgs e )
    {
      if( ( GroupsListView.SelectedItems == null ) || ( GroupsListView.SelectedItems.Count < 1 ) ||
          ( GroupsListView.SelectedItems[0].SubItems == null ) || ( GroupsListView.SelectedItems[0].SubItems.Count < 2 ) )
        return;

      String SelectedGroupName = GroupsListView.SelectedItems[0].SubItems[1].Text;

      FindGroup( SelectedGroupName );
      if( GroupDataRow != null )
      {
        // A group still in use, checked by its GroupIndex, is reported and left in place.
        if( CFRDB.GroupInUse( (Int32)GroupDataRow["GroupIndex"] ) )
        {
          String MessageStr = CFRSettingsFile.DatPassSettings.GetString( "MSG1632" ) + " '" + SelectedGroupName + "' " + CFRSettingsFile.DatPassSettings.GetString( "MSG1633" );
          MessageBox.Show( MessageStr, CFRSettingsFile.ProductName );
          return;
        }

        String MessageStr2 = CFRSettingsFile.DatPassSettings.GetString( "MSG1634" ) + " '" + SelectedGroupName + "' " + CFRSettingsFile.DatPassSettings.GetString( "MSG1635" );
        if( MessageBox.Show( MessageStr2, CFRSettingsFile.ProductName, MessageBoxButtons.YesNo ) == DialogResult.Yes )
        {
          // Delete only marks the row. Update then sends the deletion to the database, and the
          // command builder attached to the adapter derives the statements from the SELECT.
          GroupDataRow.Delete();
          OdbcCommandBuilder builder = new OdbcCommandBuilder( GroupTableDataAdapter );
          GroupTableDataAdapter.UpdateCommand = builder.GetUpdateCommand();
          GroupTableDataAdapter.Update( GroupTable );

          UpdateGroupList();
          LoadGroupTable();
          // The list was rebuilt with nothing selected, so this call leaves both buttons disabled.
          GroupsListView_SelectedIndexChanged( this, new EventArgs() );
          String MessageRemvGr = CFRSettingsFile.DatPassSettings.GetString( "MSG1636" ) + " '" + SelectedGroupName + "' " + CFRSettingsFile.DatPassSettings.GetString( "MSG1637" );
          MessageBox.Show( MessageRemvGr, CFRSettingsFile.ProductName );
          PropertiesButton.Enabled = RemoveButton.Enabled = false;
          CFRDB.AddActionToDataBase( DataBaseActions.ActionDatPassRemoveGroup, "", -1, "", "Group name: " + SelectedGroupName );
        }
      }
    }

    /// <summary>
    /// components owns imageList1, so disposing it also frees the image list.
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
    /// The column order, ImageColumn and then GroupNameColumn, matches the sub-item indices used by
    /// the handlers; the resource file supplies the texts, sizes and icon stream.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new Container();
      ComponentResourceManager resources = new ComponentResourceManager( typeof( GroupAdministrationForm ) );
      this.AddGroupButton = new Button();
      this.PropertiesButton = new Button();
      this.RemoveButton = new Button();
      this.GroupsListView = new ListView();
      this.ImageColumn = new ColumnHeader();
      this.GroupNameColumn = new ColumnHeader();
      this.imageList1 = new ImageList( this.components );
      this.CloseFormButton = new Button();
      this.SuspendLayout();
      // 
      // AddGroupButton
      // 
      resources.ApplyResources( this.AddGroupButton, "AddGroupButton" );
      this.AddGroupButton.Name = "AddGroupButton";
      this.AddGroupButton.UseVisualStyleBackColor = true;
      this.AddGroupButton.Click += new EventHandler( this.AddGroupButton_Click );
      // 
      // PropertiesButton
      // 
      resources.ApplyResources( this.PropertiesButton, "PropertiesButton" );
      this.PropertiesButton.Name = "PropertiesButton";
      this.PropertiesButton.UseVisualStyleBackColor = true;
      this.PropertiesButton.Click += new EventHandler( this.PropertiesButton_Click );
      // 
      // RemoveButton
      // 
      resources.ApplyResources( this.RemoveButton, "RemoveButton" );
      this.RemoveButton.Name = "RemoveButton";
      this.RemoveButton.UseVisualStyleBackColor = true;
      this.RemoveButton.Click += new EventHandler( this.RemoveButton_Click );
      // 
      // GroupsListView
      // 
      this.GroupsListView.Columns.AddRange( new ColumnHeader[] { this.ImageColumn, this.GroupNameColumn } );
      this.GroupsListView.LargeImageList = this.imageList1;
      resources.ApplyResources( this.GroupsListView, "GroupsListView" );
      this.GroupsListView.MultiSelect = false;
      this.GroupsListView.Name = "GroupsListView";
      this.GroupsListView.SmallImageList = this.imageList1;
      this.GroupsListView.StateImageList = this.imageList1;
      this.GroupsListView.UseCompatibleStateImageBehavior = false;
      this.GroupsListView.View = View.Details;
      this.GroupsListView.SelectedIndexChanged += new EventHandler( this.GroupsListView_SelectedIndexChanged );
      // 
      // ImageColumn
      // 
      resources.ApplyResources( this.ImageColumn, "ImageColumn" );
      // 
      // GroupNameColumn
      // 
      resources.ApplyResources( this.GroupNameColumn, "GroupNameColumn" );
      // 
      // imageList1
      // 
      this.imageList1.ImageStream = (ImageListStreamer)resources.GetObject( "imageList1.ImageStream" );
      this.imageList1.TransparentColor = Color.Transparent;
      this.imageList1.Images.SetKeyName( 0, "user_group_icon.ico" );
      // 
      // CloseFormButton
      // 
      resources.ApplyResources( this.CloseFormButton, "CloseFormButton" );
      this.CloseFormButton.Name = "CloseFormButton";
      this.CloseFormButton.UseVisualStyleBackColor = true;
      this.CloseFormButton.Click += new EventHandler( this.CloseFormButton_Click );
      // 
      // GroupAdministrationForm
      // 
      resources.ApplyResources( this, "$this" );
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add( this.CloseFormButton );
      this.Controls.Add( this.GroupsListView );
      this.Controls.Add( this.RemoveButton );
      this.Controls.Add( this.PropertiesButton );
      this.Controls.Add( this.AddGroupButton );
      this.Name = "GroupAdministrationForm";
      this.Load += new EventHandler( this.GroupAdministrationForm_Load );
      this.FormClosing += new FormClosingEventHandler( this.GroupAdministrationForm_FormClosing );
      this.ResumeLayout( false );
    }
  }
}
