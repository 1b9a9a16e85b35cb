/*
 * Builds and parses the default-calibration request on top of GetCalibrationVer2. The caller picks
 * a method, or calls SetSaveDefaultCalibrationMode to choose Set together with a flag value.
 * PopulateReport then writes the send opcode, a method byte and, only for Set, one flag byte.
 * ParseAck lets the base class parse first and, if VerifyAck passes, reads one flag byte into
 * SaveDefaultCalibrationMode at the index VerifyAck leaves.
 */
using System;

using AuxiliaryLibrary.Tools;

using MicroLabAPI.Devices;
using MicroLabAPI.OpCodes.Generic;
using MicroLabAPI.OpCodes.ReturnOpCodeEvent;

namespace MicroLabAPI.OpCodes.EC8xx
{
    [Serializable]
    public class DefaultCalibration : GetCalibrationVer2, ISubscribableOpCode, IDefaultCalibration
    {
        #region Events
        public event OnOperationCompletedDelegate OnOpCodeReturnEvent;
        #endregion

        #region Properties
        /// <summary>
        /// Sets whether the saving of the calibration file come from a tactile button
        /// </summary>
        public bool SaveDefaultCalibrationMode { get; set; }

        /// <summary>
        /// Outgoing: Sets whether the saving of the calibration file come from a tactile button
        /// </summary>
        public bool OutgoingSaveDefaultCalibrationMode { get; set; }
        #endregion

        #region Constructors
        public DefaultCalibration(MicroXDevice deviceInfo)
            : base(deviceInfo)
        {
        }
        #endregion

        #region Methods
        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = OpCodes.Send.DefaultCalibration;
        }

        protected override void InitializeOpCodeAck()
        {
            OpCodeAck = OpCodes.Ack.DefaultCalibration;
        }

        /// <summary>
        /// Sets both the method and the flag, because PopulateOutgoingSaveDefaultCalibrationMode
        /// writes the flag only when Method is Set; changing the property alone would leave it out
        /// of the report.
        /// </summary>
        public void SetSaveDefaultCalibrationMode(bool enabled)
        {
            Method = Generic.Calibration.DefaultCalibrationMethodEnum.Set;
            OutgoingSaveDefaultCalibrationMode = enabled;
        }

        public override bool ParseAck(ref byte[] data)
        {
            // The base result is returned even when VerifyAck fails, and in that case
            // SaveDefaultCalibrationMode keeps its previous value.
            bool result = base.ParseAck(ref data);
            int Index = OpCodes.StartByte;
            if (VerifyAck(ref Index))
            {
                PopulateIncomingSaveDefaultCalibrationMode(ref Index);
            }
            return result;
        }
        public void PopulateIncomingSaveDefaultCalibrationMode(ref int Index)
        {
            // Only a byte equal to 1 reads as true; 0, 2 or 0xFF all read as false.
            SaveDefaultCalibrationMode = InReport[Index++] == 1;
        }

        protected override void PopulateReport()
        {
            base.PopulateReport();
            // Writes start again at StartByte after the base preparation, in wire order: opcode,
            // method byte, then the optional flag.
            int Index = OpCodes.StartByte;

            PopulateOpCodeSend(ref Index);
            PopulateMethod(ref Index);
            PopulateOutgoingSaveDefaultCalibrationMode(ref Index);
        }
        public void PopulateOutgoingSaveDefaultCalibrationMode(ref int Index)
        {
            // For any method other than Set nothing is written and Index is not advanced, so the
            // request ends after the method byte.
            if (Method == Generic.Calibration.DefaultCalibrationMethodEnum.Set)
                OutReport[Index++] = Convert.ToByte(OutgoingSaveDefaultCalibrationMode);
        }
        private void PopulateMethod(ref int Index)
        {
            // The enum is cast straight to one byte, so its numeric value must fit in 0 to 255.
            OutReport[Index++] = (byte)Method;
        }

        #endregion
    }
}
