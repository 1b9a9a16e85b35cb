using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using AuxiliaryLibrary.Tools;
using SoftwareSpace;
using Xunit;

namespace Cfr.Tests
{
  public class LicenceTests : IDisposable
  {
    private readonly string Name = "Test-" + Guid.NewGuid().ToString( "N" );
    private Software Module;

    public void Dispose()
    {
      File.Delete( Module.LicenceFileName );
    }

    [Fact]
    public void TrialStartsOnFirstUseAndIsKeptAcrossInstances()
    {
      Module = new Software( 200, Name, "Test module", TimeSpan.FromDays( 30 ) );
      Assert.False( Module.Valid );
      Assert.Equal( Software.ValidationResult.TrialNotStarted, Module.ActivationState );

      Assert.True( Validation.CheckRegistration( Module ) );
      Assert.Equal( Software.ValidationResult.None, Module.ActivationState );

      var again = new Software( 200, Name, "Test module", TimeSpan.FromDays( 30 ) );
      Assert.True( again.Valid );
      Assert.Equal( Module.TrialStart, again.TrialStart );
      Assert.Equal( 30, again.TrialDaysLeft );
    }

    [Fact]
    public void ExpiredTrialIsInvalidDoesNotRestartAndRegistrationRefusesKeys()
    {
      Module = new Software( 201, Name, "Test module", TimeSpan.FromMilliseconds( 300 ) );
      Module.StartTrial();
      Assert.True( Module.Valid );
      Thread.Sleep( 400 );

      Assert.False( Module.Valid );
      Assert.Equal( Software.ValidationResult.TrialExpired, Module.ActivationState );
      Module.StartTrial();
      Assert.False( Module.Valid );

      bool result = true;
      var seen = Ui.Answering( () => result = Validation.CheckRegistration( Module ),
        f => { Ui.Find<TextBox>( f, t => true ).Text = "ABCD-EFGH-IJKL-MNOP"; return Ui.Press( "Register" )( f ); },
        Ui.Press( "Close" ) );
      Assert.False( result );
      Assert.False( Module.Activated );
      Assert.Contains( "The key is not valid.", seen[1] );
    }
  }
}
