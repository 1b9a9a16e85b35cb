/*
 * Fixed 16384-byte ring buffer between a producer that appends bytes and a consumer that takes
 * whole blocks. dataLock serializes writing, reading and clearing. Equal start and end indices
 * mean empty, so at most 16383 unread bytes can be told apart from an empty buffer.
 */
using System.Linq;

namespace MicroLabAPI.Communication
{
   public class CyclicBuffer
    {
        private byte[] m_SerialBuffer;
        private int m_StartSerialBufferIndex;
        private int m_EndSerialBufferIndex;

        int SERIAL_BUFFER_SIZE = 16384;
        /// <summary>
        /// Threshold used by somethingInCycliceBufferFunction; only clearCyclicCBuffer sets it,
        /// always to 1.
        /// </summary>
        int m_NumberOfBytes2Read = 1; // How many bytes do I need to read from the Serial port?

        private readonly object dataLock = new object();

        public CyclicBuffer()
        {
            m_SerialBuffer = new byte[SERIAL_BUFFER_SIZE];

        }



        /// <summary>
        /// Counts unread bytes, unwrapping when end has passed the array end: start 16380 and end 4
        /// give 16384 - 16380 + 4 = 8.
        /// </summary>
        public int numAvailableBytes()
        {
                if (m_EndSerialBufferIndex > m_StartSerialBufferIndex)
                {
                    return (m_EndSerialBufferIndex - m_StartSerialBufferIndex);
                }
                else if (m_EndSerialBufferIndex < m_StartSerialBufferIndex)
                {
                    return (SERIAL_BUFFER_SIZE - m_StartSerialBufferIndex + m_EndSerialBufferIndex);

                }
                else
                {
                    return (0);
                }
        } //end numCycliceBufferBytes

        public bool somethingInCycliceBufferFunction()
        {
            lock (dataLock)
            {
                if (((m_StartSerialBufferIndex < m_EndSerialBufferIndex) && ((m_EndSerialBufferIndex - m_StartSerialBufferIndex) >= m_NumberOfBytes2Read)) ||
                   ((m_EndSerialBufferIndex < m_StartSerialBufferIndex) && (SERIAL_BUFFER_SIZE - m_StartSerialBufferIndex + m_EndSerialBufferIndex >= m_NumberOfBytes2Read)))
                {
                    return (true);
                }
                else
                {
                    return (false);
                }
            }

        } //end somethingInCycliceBufferFunction 

        /// <summary>
        /// Copies inLen bytes one at a time, wrapping end at 16384. Free space is never checked, so
        /// writing past start overwrites unread bytes, and the count then reflects only the wrapped
        /// distance.
        /// </summary>
        public void writeCycliceBuffer(int inLen, byte[] tempBuffer)
        {
            lock (dataLock)
            {
                for (int i = 0; i < inLen; i++)
                {
                    m_SerialBuffer[m_EndSerialBufferIndex] = tempBuffer[i];
                    m_EndSerialBufferIndex = (m_EndSerialBufferIndex + 1) % SERIAL_BUFFER_SIZE;
                }  //end for
            }
        } //end writeCycliceBuffer


        /// <summary>
        /// All or nothing: when at least length bytes are buffered, it copies exactly length of
        /// them and returns length; otherwise it consumes nothing and returns 0.
        /// </summary>
        public int ReadInto(byte[] destination, int destOffset, int length)
        {
            lock (dataLock)
            {
                if (((m_EndSerialBufferIndex > m_StartSerialBufferIndex)
                    && ((m_EndSerialBufferIndex - m_StartSerialBufferIndex) >= length)) ||
                   ((m_EndSerialBufferIndex < m_StartSerialBufferIndex)
                    && (SERIAL_BUFFER_SIZE - m_StartSerialBufferIndex
                    + m_EndSerialBufferIndex >= length)))
                {
                    for (int i = 0; i < length; i++)
                    {
                        destination[destOffset + i] =
                            m_SerialBuffer[m_StartSerialBufferIndex];
                        m_StartSerialBufferIndex
                            = (m_StartSerialBufferIndex + 1)
                            % SERIAL_BUFFER_SIZE;
                    } //end for 
                    return length;
                } //end if
            }
            return 0;
        }
        /// <summary>
        /// When too few bytes are buffered, nothing is consumed and the returned array is all
        /// zeros, which looks the same as real zero data.
        /// </summary>
        public byte[] readCycliceBuffer(int Length)
        {
            byte[] rc = new byte[Length];
            ReadInto(rc, 0, Length);
            return rc;
        } //end readCycliceBuffer

        /// <summary>
        /// Resets both indices, which discards unread bytes without clearing the array.
        /// </summary>
        private void clearCyclicCBuffer()
        {
            lock (dataLock)
            {
                m_StartSerialBufferIndex = 0;
                m_EndSerialBufferIndex = 0;
                m_NumberOfBytes2Read = 1;
            }
        } //end clearCyclicCBuffer
    }
}
