using System;
using System.Text;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DataNetBase.Devices;
using AuxiliaryLibrary.Tools;
using System.ComponentModel;


namespace DataNetBase
{
    /// <summary>
    /// Holds the calibration parameters for a sensor.
    /// </summary>
    [Serializable][Browsable(false)][EditorBrowsable(EditorBrowsableState.Never)]
    public class CalibrationParameterList : SList<CalibrationParameters> 
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationParameterList"/> class.
        /// </summary>
        public CalibrationParameterList() : base() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationParameterList"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> to populate with data.</param>
		/// <param name="ctxt">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext" />) for this serialization.</param>
		public CalibrationParameterList(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }

        /// <summary>
        /// Saves the specified CPL.
        /// </summary>
        /// <param name="CPL">The CPL.</param>
        /// <param name="FilePathName">Name of the file path.</param>
        public static void Save(CalibrationParameterList CPL, string FilePathName)
        {
            try
            {
                // A file that is not valid is turned into an exception here, so it reaches the
                // same message box as a failed write. Save never rethrows, so the caller cannot
                // tell that the save failed.
                using ( IO IOFile = new IO(FilePathName, false) )
                {
                    if ( IOFile.Valid ) IOFile.EncryptAndSerialize<CalibrationParameterList>( CPL );
                    else throw new Exception("Encoutered an error saving " + IOFile.FileName );
                }
            }
            catch (Exception CPL_ERR)
            {
                MessageBox.Show(Settings.SettingsFile.BaseSettings.GetString("MSG1096") + "\n" + CPL_ERR.Message, Settings.SettingsFile.BaseSettings.ProductName);
            }        }

        /// <summary>Loads the specified file path name.</summary>
        /// <param name="FilePathName">Name of the file path.</param>
        public static CalibrationParameterList Load(string FilePathName)
        {
            // Load returns null on any failure, so callers must check the result before using it.
            CalibrationParameterList CalibrationPL = null;
            try
            { 
                using( IO IOFile = new IO( FilePathName, false ) )
                {
                    if ( IOFile.Valid ) CalibrationPL = IOFile.DecryptAndDeserialize<CalibrationParameterList>();
                    else throw new Exception("Encoutered an error loading " + IOFile.FileName);
                }
            }
            catch (InvalidCastException CPL_ERR1)
            {
                MessageBox.Show( Settings.SettingsFile.BaseSettings.GetString("MSG737") + "\n" + CPL_ERR1.Message, Settings.SettingsFile.BaseSettings.ProductName);
            }
            catch (Exception CPL_ERR)
            {
                MessageBox.Show( Settings.SettingsFile.BaseSettings.GetString("MSG690") + "\n" + CPL_ERR.Message, Settings.SettingsFile.BaseSettings.ProductName);
            }
            return CalibrationPL;
        }
    }
}
