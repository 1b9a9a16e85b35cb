/*
 * Abstract op code for reading a device's logged memory. Command selects starting anew,
 * continuing, cancelling or querying download info, and GenericCommand maps it to the generic op
 * code to send. Subclasses parse the reply's message type and download details and implement the
 * Anew, Next and Cancel steps. Setting Command to Anew resets NumberOfPackets to 0.
 */
using System;


using MicroLabAPI.Settings;
using MicroLabAPI.Devices;
using DataNetBase.Devices;

namespace MicroLabAPI.OpCodes.Generic
{
    [Serializable]
    public abstract class Download : OpCode
    {
        public enum DownloadCommandEnum : byte
        {
            Next,
            Anew,
            Cancel,
            GetDownloadInfo,
        }

        /// <summary>
        /// The three end markers use the explicit values 15, 16 and 17, while NumberOfPackets and
        /// MemoryFull are 0 and 1.
        /// </summary>
        public enum MessageTypeEnum
        {
            NumberOfPackets,
            MemoryFull,
            EndOfPackets = 15,
            EndOfCycleReached = 16,
            EndOfPacketsExtended = 17,
        }

        public string Name { get; set; }
        private DownloadCommandEnum _Command;
        private uint _NumberOfPackets;
        private MessageTypeEnum _MessageType;
        
        private Time _StartTimeDate;

        public Time StartTimeDate { get => _StartTimeDate; set => _StartTimeDate = value; }

        public ushort StartAddress { get; protected set; }
        public ushort AbsEndAddress { get; protected set; }
        public ushort EndAddress { get; protected set; }

        public MessageTypeEnum MessageType { get => _MessageType;
                                             set => _MessageType = value;
        }
        public uint NumberOfPackets { get => _NumberOfPackets;
                                      set => _NumberOfPackets = value;
        }
        public DownloadCommandEnum Command {
                                      get => _Command;
                                      // Once Cancel is set, setting Next (value 0) is ignored, so
                                      // a pending cancel is not overwritten by a Next. Any other
                                      // command, including Anew, still replaces it.
                                      set {  if(!((_Command == DownloadCommandEnum.Cancel) && (value == 0)))
                                            {
                                                _Command = value;
                                                if(value == DownloadCommandEnum.Anew)
                                                {
                                                    NumberOfPackets = 0;
                                                }
                                            }
                                         }
        }

        /// <summary>
        /// Anew and GetDownloadInfo both fall to the default and map to the plain Download op code.
        /// </summary>
        public GenericOpCodeEnum GenericCommand
        {
            get
            {
                switch(Command)
                {
                    case DownloadCommandEnum.Next:
                        return GenericOpCodeEnum.DownloadNext;
                    case DownloadCommandEnum.Cancel:
                        return GenericOpCodeEnum.DownloadCancel;
                    default:
                        return GenericOpCodeEnum.Download;
                }
            }
        }
        public Download(MicroLabAPI.Devices.MicroXDevice deviceInfo, Settings.ProtocolTypeEnum ProtocolType) : base(deviceInfo, ProtocolType) { }

        protected abstract void PopulateMessageType(ref int Index);
        protected abstract void PopulateDownloadInfo(ref int Index);

        /// <summary>
        /// Throws NotSupportedException unless a subclass overrides it.
        /// </summary>
        public virtual void GetDownloadInfo()
        {
            throw new NotSupportedException();
        }

        public abstract void Anew();

        public abstract void Next();

        public abstract void Cancel();
    }
}
