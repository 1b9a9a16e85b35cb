using System;
using System.Management;
using System.Windows.Forms;
using DataNetBase.Settings;

namespace DataNetBase.Communication
{
   public class USBDeviceInfo
   {
      public USBDeviceInfo(string deviceID, string pnpDeviceID, string description)
      {
         DeviceID = deviceID;
         PnpDeviceID = pnpDeviceID;
         Description = description;
      }

      public string DeviceID { get; private set; }
      public string PnpDeviceID { get; private set; }
      public string Description { get; private set; }
   }

   public class USBUtils
   {
      public event EventHandler OnUSBNodesChangeEvent;

      public bool usbNodeChangeDetected = false;

      /// <summary>
      /// Lists every Plug and Play entity, not only USB ones; a WMI failure returns whatever was
      /// gathered so far, possibly empty.
      /// </summary>
      public System.Collections.Generic.List<USBDeviceInfo> GetUSBDevices()
      {
         var devices = new System.Collections.Generic.List<USBDeviceInfo>();
         var searcher = new ManagementObjectSearcher("Select * From Win32_PnPEntity");
         ManagementObjectCollection collection;
         try
         {
            collection = searcher.Get();

            foreach (var device in collection)
            {
               // Property values can be null, so callers must allow for null strings.
               devices.Add(new USBDeviceInfo(
               (string)device.GetPropertyValue("DeviceID"),
               (string)device.GetPropertyValue("PNPDeviceID"),
               (string)device.GetPropertyValue("Description")
               ));
            }

            collection.Dispose();
         }
         catch (Exception)
         {
         }

         return devices;
      }

      public bool MicroliteInDFUModePresent()
      {
         bool foundInDFUMode = false;

         var usbDevices = GetUSBDevices();

         foreach (var usbDevice in usbDevices)
         {
            string deviceId = usbDevice.DeviceID;

            // Matches on the device ID only; the first matching entry decides the result and later
            // ones are not checked.
            if (deviceId.Contains("VID_0483") && deviceId.Contains("PID_DF11"))
            {
               // A description containing "dfu mode" offers the driver guide and returns false;
               // any other description returns true.
               if (usbDevice.Description.ToLower().Contains("dfu mode"))
               {
                  // The guide is expected next to the application; Process.Start throws if it is
                  // absent.
                  string PDF_path = AppDomain.CurrentDomain.BaseDirectory + "\\driver_update_melvetia.pdf";
                  DialogResult dialogResult = MessageBox.Show("The device driver needed to update the firmware of your MicroLite is not selected properly. Would you like to learn how to select the propper device driver?", SettingsFile.BaseSettings.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                  if (dialogResult == DialogResult.Yes)
                     System.Diagnostics.Process.Start(PDF_path);
                  foundInDFUMode = false;
                  break;
               }
               else
               {
                  foundInDFUMode = true;
                  break;
               }
            }
         }

         return foundInDFUMode;
      }

      public bool MicrologPROInDFUModePresent()
      {
         bool foundInDFUMode = false;

         var usbDevices = GetUSBDevices();

         foreach (var usbDevice in usbDevices)
         {
            string deviceId = usbDevice.DeviceID;

            // Same check and dialog as MicroliteInDFUModePresent.
            if (deviceId.Contains("VID_0483") && deviceId.Contains("PID_DF11"))
            {
               if (usbDevice.Description.ToLower().Contains("dfu mode"))
               {
                  string PDF_path = AppDomain.CurrentDomain.BaseDirectory + "\\driver_update_melvetia.pdf";
                  DialogResult dialogResult = MessageBox.Show("The device driver needed to update the firmware of your MicroLite is not selected properly. Would you like to learn how to select the propper device driver?", SettingsFile.BaseSettings.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                  if (dialogResult == DialogResult.Yes)
                     System.Diagnostics.Process.Start(PDF_path);
                  foundInDFUMode = false;
                  break;
               }
               else
               {
                  foundInDFUMode = true;
                  break;
               }
            }
         }

         return foundInDFUMode;
      }

      public bool DeviceInDFUModePresent()
      {
         // Both device families use the same check, so this delegates to one of them.
         return MicrologPROInDFUModePresent();
      }

   }
}
