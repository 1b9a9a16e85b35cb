// Stand-in for the Bluetooth LE part of the third-party wireless library (only the members 026's
// BLEManager and BT06Device call). There is no Bluetooth stack behind it: the manager finds no
// LE radio, so every call that needs one answers with an error code and no event is raised.
using System;

using wclCommon;

namespace wclBluetooth
{
  public enum wclBluetoothLeScanningMode
  {
    smActive
  }

  public enum wclGattOperationFlag
  {
    goNone
  }

  public enum wclGattProtectionLevel
  {
    plNone
  }

  public enum wclGattSubscribeKind
  {
    skReading
  }

  public enum wclGattWriteKind
  {
    wkCommand
  }

  public static class wclBluetoothErrors
  {
    // Bluetooth codes start at their own base (see wclCommon.wclErrors).
    public const int WCL_E_BLUETOOTH_BASE = 0x00040000;
    public const int WCL_E_BLUETOOTH_MANAGER_NOT_OPENED = WCL_E_BLUETOOTH_BASE + 0x01;
    public const int WCL_E_BLUETOOTH_LE_RADIO_NOT_FOUND = WCL_E_BLUETOOTH_BASE + 0x02;
    public const int WCL_E_BLUETOOTH_RADIO_UNAVAILABLE = WCL_E_BLUETOOTH_BASE + 0x03;
    public const int WCL_E_GATT_CLIENT_NOT_CONNECTED = WCL_E_BLUETOOTH_BASE + 0x04;
  }

  public delegate void wclBluetoothLeManufacturerRawFrameEvent(object Sender, long Address, long Timestamp,
    sbyte Rssi, ushort CompanyId, byte[] Data);

  public delegate void wclClientConnectionConnectEvent(object Sender, int Error);

  public delegate void wclClientConnectionDisconnectEvent(object Sender, int Reason);

  public delegate void wclGattCharacteristicChangedEvent(object Sender, ushort Handle, byte[] Value);

  /// <summary>
  /// Opens the Bluetooth stack and hands out its LE radio. Without a stack there is none.
  /// </summary>
  public class wclBluetoothManager
  {
    private bool FActive;

    public int Open(bool UseMessageProcessing = true)
    {
      FActive = true;
      return wclErrors.WCL_E_SUCCESS;
    }

    public int Close()
    {
      FActive = false;
      return wclErrors.WCL_E_SUCCESS;
    }

    public int GetLeRadio(out wclBluetoothRadio Radio)
    {
      Radio = null;
      if (!FActive)
        return wclBluetoothErrors.WCL_E_BLUETOOTH_MANAGER_NOT_OPENED;
      return wclBluetoothErrors.WCL_E_BLUETOOTH_LE_RADIO_NOT_FOUND;
    }
  }

  /// <summary>
  /// A Bluetooth radio. The stand-in manager never hands one out.
  /// </summary>
  public class wclBluetoothRadio
  {
    public bool LeSupported { get { return false; } }

    public int TurnOn()
    {
      return wclBluetoothErrors.WCL_E_BLUETOOTH_RADIO_UNAVAILABLE;
    }

    public int GetHciVersion(out byte Version, out ushort Revision)
    {
      Version = 0;
      Revision = 0;
      return wclBluetoothErrors.WCL_E_BLUETOOTH_RADIO_UNAVAILABLE;
    }

    public int GetLmpVersion(out byte Version, out ushort Subversion)
    {
      Version = 0;
      Subversion = 0;
      return wclBluetoothErrors.WCL_E_BLUETOOTH_RADIO_UNAVAILABLE;
    }
  }

  public struct wclGattUuid
  {
    public Guid LongUuid;
  }

  public struct wclGattService
  {
    public wclGattUuid Uuid;
  }

  public struct wclGattCharacteristic
  {
    public wclGattUuid Uuid;
  }

  /// <summary>
  /// Listens for LE advertisements on a radio; without a radio it cannot start.
  /// </summary>
  public class wclBluetoothLeBeaconWatcher
  {
    public event wclBluetoothLeManufacturerRawFrameEvent OnManufacturerRawFrame;

    public ushort ScanInterval { get; set; }

    public wclBluetoothLeScanningMode ScanningMode { get; set; }

    public int Start(wclBluetoothRadio Radio)
    {
      if (Radio == null || !Radio.LeSupported)
        return wclBluetoothErrors.WCL_E_BLUETOOTH_RADIO_UNAVAILABLE;
      return wclErrors.WCL_E_SUCCESS;
    }
  }

  /// <summary>
  /// GATT client of one LE device. Connecting needs a radio, so it fails here; every operation
  /// on a client that is not connected answers "not connected".
  /// </summary>
  public class wclGattClient
  {
    public event wclClientConnectionConnectEvent OnConnect;
    public event wclClientConnectionDisconnectEvent OnDisconnect;
    public event wclGattCharacteristicChangedEvent OnCharacteristicChanged;

    public long Address { get; set; }

    public bool ConnectOnRead { get; set; }

    public bool ForceNotifications { get; set; }

    public bool Connected { get; private set; }

    public int Connect(wclBluetoothRadio Radio)
    {
      // No radio can be had here (see wclBluetoothManager.GetLeRadio), so no link is made.
      return wclBluetoothErrors.WCL_E_BLUETOOTH_RADIO_UNAVAILABLE;
    }

    public int Disconnect()
    {
      if (!Connected)
        return wclBluetoothErrors.WCL_E_GATT_CLIENT_NOT_CONNECTED;
      Connected = false;
      OnDisconnect?.Invoke(this, wclErrors.WCL_E_SUCCESS);
      return wclErrors.WCL_E_SUCCESS;
    }

    public int GetMaxPduSize(out ushort Size)
    {
      Size = 0;
      return wclBluetoothErrors.WCL_E_GATT_CLIENT_NOT_CONNECTED;
    }

    public int ReadServices(wclGattOperationFlag OperationFlag, out wclGattService[] Services)
    {
      Services = null;
      return wclBluetoothErrors.WCL_E_GATT_CLIENT_NOT_CONNECTED;
    }

    public int ReadCharacteristics(wclGattService Service, wclGattOperationFlag OperationFlag,
      out wclGattCharacteristic[] Characteristics)
    {
      Characteristics = null;
      return wclBluetoothErrors.WCL_E_GATT_CLIENT_NOT_CONNECTED;
    }

    public int SubscribeForNotifications(wclGattCharacteristic Characteristic, wclGattOperationFlag OperationFlag,
      wclGattProtectionLevel Protection, wclGattSubscribeKind Kind)
    {
      return wclBluetoothErrors.WCL_E_GATT_CLIENT_NOT_CONNECTED;
    }

    public int WriteCharacteristicValue(wclGattCharacteristic Characteristic, byte[] Value,
      wclGattProtectionLevel Protection, wclGattWriteKind Kind)
    {
      return wclBluetoothErrors.WCL_E_GATT_CLIENT_NOT_CONNECTED;
    }
  }
}
