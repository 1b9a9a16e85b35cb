using System;
using System.ComponentModel;

namespace DataNetAPI{

	/// <summary>
	/// Delegate for Opening DataNet multi-setup dialog without better
	/// choice of dialog constructor signature in choosing parameters.
	/// </summary>
    [Browsable (false), 
    EditorBrowsable (EditorBrowsableState.Never)]
    public delegate void OpenDataNetMultiSetupDialogDelegate (DataNetBase.Devices.DeviceList<DataNetDevice> DataNetDeviceInfoList);
}
