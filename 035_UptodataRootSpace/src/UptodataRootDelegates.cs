/*
 * Declares the component status values and the callback signatures through which the update logic
 * reports progress, status text and component highlighting, asks to shut the application down and
 * adds tree nodes.
 */
using System;
using System.Windows.Forms;
using UptodataHeaderSpace;

namespace UptodataRootSpace
{
    public enum ComponentStatusEnum
    {
        On, Off, Download, OK, Error
    }

    public delegate void ExitDelegate();
    public delegate void RestoreProgressDelegate(int Value, float Size);
    public delegate void ExcludeComponentDelegate(string key, ComponentStatusEnum State);
    public delegate void HighlightComponentDelegate(string ComponentName, ComponentStatusEnum State, bool Silent);
    public delegate void AddNodeDelegate(TreeNode node);
    public delegate void ReportProgressDelegate(int Percentage, object State);
    public delegate void SetStatusStripDelegate(string FilePath);
    public delegate void LogExceptionDelegate(Exception e);
    /// <summary>
    /// Returning false stops InstallComponents from copying when a shutdown is needed.
    /// </summary>
    public delegate bool InvokeAppShutDownDelegate();
}
