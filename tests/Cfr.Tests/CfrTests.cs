using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CFR;
using DatPass;
using Xunit;

namespace Cfr.Tests
{
  public class CfrTests : IDisposable
  {
    private readonly string DbFile = Path.Combine( Path.GetTempPath(), "cfr-test-" + Guid.NewGuid().ToString( "N" ) + ".db" );
    private readonly CFRDataBase Db;

    public CfrTests()
    {
      Db = new CFRDataBase( DbFile );
      Db.UsersName = "admin";
      CFRSettingsFile.CFRDB = Db;
    }

    public void Dispose()
    {
      CFRSettingsFile.CFRDB = null;
      Db.Dispose();
      File.Delete( DbFile );
    }

    private List<string> Audit()
    {
      var rows = new List<string>();
      using( var cmd = new OdbcCommand( "SELECT ActionName, Comment, UserName FROM ActionsTable ORDER BY ActionIndex", Db.DataBaseConnection ) )
      using( var r = cmd.ExecuteReader() )
        while( r.Read() )
          rows.Add( r.GetString( 0 ) + "|" + r.GetString( 1 ) + "|" + r.GetString( 2 ) );
      return rows;
    }

    private object Scalar( string Sql )
    {
      using( var cmd = new OdbcCommand( Sql, Db.DataBaseConnection ) )
        return cmd.ExecuteScalar();
    }

    private static void Select( ListView List, string Name )
    {
      List.SelectedItems.Clear();
      List.Items.Cast<ListViewItem>().First( i => i.SubItems[1].Text == Name ).Selected = true;
    }

    [Fact]
    public void SettingsFileIsSavedEncryptedAndLoadedBack()
    {
      var settings = CFRSettingsFile.DatPassSettings;
      settings.PasswordMinimumLength = 9;
      settings.CFRDBPath = "/some/where/CFR.db";
      settings.SaveSettings();

      byte[] file = File.ReadAllBytes( CFRSettingsFile.DatPassCFRSettingsFileName );
      string asText = Encoding.UTF8.GetString( file );
      Assert.DoesNotContain( "CFRDBPath", asText );
      Assert.DoesNotContain( "/some/where", asText );

      settings.PasswordMinimumLength = 4;
      settings.CFRDBPath = "";
      settings.LoadSettings();
      Assert.Equal( 9, settings.PasswordMinimumLength );
      Assert.Equal( "/some/where/CFR.db", settings.CFRDBPath );
    }

    [Fact]
    public void UserAdministrationAddsDeactivatesAndResetsPasswordWithAuditEntries()
    {
      using( var form = new UserAdministrationForm() )
      {
        form.Show();
        var list = Ui.Get<ListView>( form, "UsersListView" );

        Ui.Answering( () => Ui.Click( form, "AddUserButton" ),
          f => { Ui.Find<TextBox>( f, t => t.Name == "UserNameTextBox" ).Text = "jsmith"; return Ui.Press( "OK" )( f ); } );
        Assert.Equal( 1, Convert.ToInt32( Scalar( "SELECT COUNT(*) FROM UsersTable WHERE UserName = 'jsmith' AND GroupIndex = 1" ) ) );
        Assert.Contains( "jsmith", list.Items.Cast<ListViewItem>().Select( i => i.SubItems[1].Text ) );

        Select( list, "jsmith" );
        Ui.Click( form, "DeactivateButton" );
        Assert.Equal( 0, Convert.ToInt32( Scalar( "SELECT IsActive FROM UsersTable WHERE UserName = 'jsmith'" ) ) );
        Assert.Equal( 1, list.Items.Cast<ListViewItem>().First( i => i.SubItems[1].Text == "jsmith" ).StateImageIndex );

        Scalar( "UPDATE UsersTable SET Password = 'secret' WHERE UserName = 'jsmith'" );
        Ui.Call( form, "LoadUsersTable" );
        Select( list, "jsmith" );
        Ui.Answering( () => Ui.Click( form, "RenewPasswordButton" ), Ui.Press( "OK" ) );
        Assert.Equal( "", Scalar( "SELECT Password FROM UsersTable WHERE UserName = 'jsmith'" ) );
        form.Close();
      }

      Assert.Equal( new[] { "ActionAddUser|User name: jsmith|admin", "ActionDeactivateUser|User name: jsmith|admin", "ActionChangeUserProperties|Password reset, user name: jsmith|admin" }, Audit() );
    }

    [Fact]
    public void UserButtonsAreDisabledWhenTheSelectionIsCleared()
    {
      Scalar( "INSERT INTO GroupTable (GroupIndex, GroupName) VALUES (2, 'Operators')" );
      Scalar( "INSERT INTO UsersTable (UserName, GroupIndex) VALUES ('op1', 2)" );

      using( var form = new UserAdministrationForm() )
      {
        form.Show();
        var list = Ui.Get<ListView>( form, "UsersListView" );
        var buttons = new[] { "PropertiesButton", "DeactivateButton", "RenewPasswordButton" }.Select( b => Ui.Get<Button>( form, b ) ).ToList();

        Select( list, "op1" );
        Assert.All( buttons, b => Assert.True( b.Enabled ) );
        list.SelectedItems.Clear();
        Assert.All( buttons, b => Assert.False( b.Enabled, b.Name ) );
        form.Close();
      }
    }

    [Fact]
    public void GroupDeletionIsRefusedForAdministratorAndGroupsInUse()
    {
      Scalar( "INSERT INTO GroupTable (GroupIndex, GroupName) VALUES (2, 'Operators')" );
      Scalar( "INSERT INTO GroupTable (GroupIndex, GroupName) VALUES (3, 'Guests')" );
      Scalar( "INSERT INTO UsersTable (UserName, GroupIndex) VALUES ('op1', 2)" );

      using( var form = new GroupAdministrationForm() )
      {
        form.Show();
        var list = Ui.Get<ListView>( form, "GroupsListView" );
        var remove = Ui.Get<Button>( form, "RemoveButton" );

        Select( list, "Administrator" );
        Assert.False( remove.Enabled );

        Select( list, "Operators" );
        Assert.True( remove.Enabled );
        var seen = Ui.Answering( () => Ui.Click( form, "RemoveButton" ), Ui.Press( "OK" ) );
        Assert.Single( seen );
        Assert.Equal( 1, Convert.ToInt32( Scalar( "SELECT COUNT(*) FROM GroupTable WHERE GroupName = 'Operators'" ) ) );

        Select( list, "Guests" );
        Ui.Answering( () => Ui.Click( form, "RemoveButton" ), Ui.Press( "Yes" ), Ui.Press( "OK" ) );
        Assert.Equal( 0, Convert.ToInt32( Scalar( "SELECT COUNT(*) FROM GroupTable WHERE GroupName = 'Guests'" ) ) );
        Assert.DoesNotContain( "Guests", list.Items.Cast<ListViewItem>().Select( i => i.SubItems[1].Text ) );
        form.Close();
      }

      Assert.Equal( new[] { "ActionDatPassRemoveGroup|Group name: Guests|admin" }, Audit() );
    }
  }
}
