using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace Cfr.Tests
{
  /// <summary>Drives the forms as a user would: reaches private controls and answers the modal dialogs they open.</summary>
  static class Ui
  {
    public static T Get<T>( object Owner, string Field )
    {
      return (T)Owner.GetType().GetField( Field, BindingFlags.Instance | BindingFlags.NonPublic ).GetValue( Owner );
    }

    public static void Click( object Owner, string Button )
    {
      Owner.GetType().GetMethod( Button + "_Click", BindingFlags.Instance | BindingFlags.NonPublic ).Invoke( Owner, new object[] { null, EventArgs.Empty } );
    }

    public static void Call( object Owner, string Method )
    {
      Owner.GetType().GetMethod( Method, BindingFlags.Instance | BindingFlags.NonPublic ).Invoke( Owner, null );
    }

    /// <summary>Runs Action while a timer answers each modal dialog that appears with the next answer; returns the dialogs' titles/texts seen.</summary>
    public static List<string> Answering( Action Action, params Func<Form, bool>[] Answers )
    {
      var seen = new List<string>();
      var queue = new Queue<Func<Form, bool>>( Answers );
      var timer = new Timer { Interval = 50 };
      timer.Tick += delegate
      {
        Form top = Application.OpenForms.Cast<Form>().LastOrDefault( f => f.Modal && f.Visible );
        if( top == null || queue.Count == 0 )
          return;
        seen.Add( top.GetType().Name + ": " + string.Join( " ", top.Controls.Cast<Control>().Select( c => c.Text ) ) + " " + top.Text );
        queue.Dequeue()( top );
      };
      timer.Start();
      try { Action(); }
      finally { timer.Stop(); timer.Dispose(); }
      return seen;
    }

    /// <summary>An answer that presses the button with the text (Yes, OK, ...).</summary>
    public static Func<Form, bool> Press( string Text )
    {
      return f => { Find<Button>( f, b => b.Text.Replace( "&", "" ) == Text ).PerformClick(); return true; };
    }

    public static T Find<T>( Control Parent, Func<T, bool> Match ) where T : Control
    {
      foreach( Control c in Parent.Controls )
      {
        if( c is T t && Match( t ) )
          return t;
        T inner = Find( c, Match );
        if( inner != null )
          return inner;
      }
      return null;
    }
  }
}
