#region

using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Windows.Forms;
using System.ComponentModel;
using DataNetBase.Settings;
using static DataNetBase.Communication.Structures;
using AuxiliaryLibrary;
using DataNetBase.Devices;

#endregion

namespace DataNetBase.Communication
{
   /// <summary>
   /// Subclasses an existing window handle to receive WM_DEVICECHANGE and raises events when serial
   /// ports appear or go away.
   /// </summary>
   [Browsable(false)]
   [EditorBrowsable(EditorBrowsableState.Never)]
   public class USBCOMDetectionClass : NativeWindow
   {
      private const int WM_DEVICECHANGE = 0x0219;

      public USBUtils usbUtils;

      public USBCOMDetectionClass(IntPtr NewHandle)
      {
         SettingsFile.WriteToDisconnectionsLog("Init");
         // keep this class up to date on windows messages.
         AssignHandle(NewHandle);
         usbUtils = new USBUtils();
      }

      [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
      private struct DEV_BROADCAST_PORT
      {
         public int dbcp_size;
         public int dbcp_devicetype;
         public int dbcp_reserved;
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)] public string dbcp_name;
      }

      [StructLayout(LayoutKind.Sequential)]
      private struct DEV_BROADCAST_HDR
      {
         public int dbch_size;
         public int dbch_devicetype;
         public int dbch_reserved;
      }

      public event USBCOMPortDetectionEventHandler USBCOMPortWasDetectedEvent;
      public event USBCOMPortDetectionEventHandler USBCOMPortWasDisonnectedEvent;

      [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
      protected override void WndProc(ref Message aMessage)
      {
         if (aMessage.Msg == WM_DEVICECHANGE)
         {
            BroadcastHeader bHeader;
            DeviceEvent wParam = (DeviceEvent)aMessage.WParam.ToInt32();

            System.Diagnostics.Debug.WriteLine("WM Device Change");

            // A node change only sets a flag on USBUtils; no event is raised here.
            if (wParam == Structures.DeviceEvent.NodesChange)
            {
               usbUtils.usbNodeChangeDetected = true;
               System.Diagnostics.Debug.WriteLine("Nodes Change broadcasted");
            }

            if (wParam == Structures.DeviceEvent.Arrival || wParam == Structures.DeviceEvent.RemoveComplete)
            {
               // Only the common header is read first, since the full layout depends on the device
               // type it reports.
               bHeader = (BroadcastHeader)Marshal.PtrToStructure(aMessage.LParam, typeof(BroadcastHeader));

               if (bHeader.Type == DeviceType.Port)
               {
                  // The port name is read in place from the broadcast buffer into a fixed
                  // 255-character field.
                  DEV_BROADCAST_PORT broadcastPORT = (DEV_BROADCAST_PORT)Marshal.PtrToStructure(aMessage.LParam, typeof(DEV_BROADCAST_PORT));
                  string comPortName = broadcastPORT.dbcp_name;
                  bool raised = false;
                  try
                  {
                     if (wParam == Structures.DeviceEvent.Arrival)
                     {
                        SettingsFile.WriteToDisconnectionsLog("+++ USBCOMPortWasDetectedEvent " + comPortName);
                        USBCOMPortWasDetectedEvent?.Invoke(comPortName);
                     }
                     else
                     {
                        SettingsFile.WriteToDisconnectionsLog("--- USBCOMPortWasDisonnectedEvent " + comPortName);
                        USBCOMPortWasDisonnectedEvent?.Invoke(comPortName);
                     }
                     raised = true;
                  }
                  catch (Exception)
                  {
                     broadcastPORT = (DEV_BROADCAST_PORT)Marshal.PtrToStructure(aMessage.LParam, typeof(DEV_BROADCAST_PORT));
                     comPortName = broadcastPORT.dbcp_name;
                  }

                  // This runs only when the try block did not finish raising the event,
                  // so each subscriber gets every arrival and removal once.
                  if (!raised && wParam == Structures.DeviceEvent.Arrival)
                  {
                     SettingsFile.WriteToDisconnectionsLog("+++ USBCOMPortWasDetectedEvent " + comPortName);
                     USBCOMPortWasDetectedEvent?.Invoke(comPortName);
                  }
                  else if (!raised)
                  {
                     SettingsFile.WriteToDisconnectionsLog("--- USBCOMPortWasDisonnectedEvent " + comPortName);
                     USBCOMPortWasDisonnectedEvent?.Invoke(comPortName);
                  }
               }
            }
         }

         // Always passes the message on, so default window handling still runs.
         base.WndProc(ref aMessage);
      }
   }
}
