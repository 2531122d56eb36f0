using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace EldaBex
{
    /// <summary>
    ///    Adaptér, který zpřístupňuje COM <see cref="IStream"/> jako <see cref="System.IO.Stream"/>.
    /// </summary>
    /// <uses>System.IO.Stream</uses>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class StreamAdaptor : Stream
    {
        /// <summary>
        ///    Zapouzdřená instance IStream.
        /// </summary>
        private IStream inner;

        /// <summary>
        /// Nothing here releases the wrapped IStream, so its lifetime stays with the caller.
        /// </summary>
        public StreamAdaptor(IStream stream)
        {
            this.inner = stream;
        }

        /// <summary>
        ///    Informace, zda lze číst.
        /// </summary>
        public override bool CanRead
        {
            get { return true; }
        }

        /// <summary>
        ///    Informace, zda lze měnit pozici v proudu.
        /// </summary>
        public override bool CanSeek
        {
            // Reported as not seekable, so stream consumers do not rely on Length or Position,
            // which both throw.
            get { return false; }
        }

        /// <summary>
        ///    Informace, zda lze zapisovat.
        /// </summary>
        public override bool CanWrite
        {
            get { return true; }
        }

        /// <summary>
        ///    Potvrdí zapsaná data do zapouzdřeného IStream.
        /// </summary>
        public override void Flush()
        {
            // Zero is STGC_DEFAULT, the plain commit mode of IStream.Commit.
            inner.Commit(0);
        }

        /// <summary>
        ///    Délka proudu. Není podporována.
        /// </summary>
        public override long Length
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        ///    Pozice v proudu. Není podporována.
        /// </summary>
        public override long Position
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        ///    Čtením se získají data ze zapouzdřeného IStream.
        /// </summary>
        /// <param name="buffer">
        ///    Buffer, do kterého se data načtou.
        /// </param>
        /// <param name="offset">
        ///    Musí být nula.
        /// </param>
        /// <param name="count">
        ///    Počet bajtů, které mají být čteny.
        /// </param>
        /// <returns>
        ///    Počet načtených bajtů.
        /// </returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int bytesRead = 0;

            if (offset != 0) throw new ArgumentException("musi byt nula", "offset");
            // IStream.Read reports the byte count through this pointer, so data holding zero bytes
            // (UTF-16 text, for one) is counted whole.
            IntPtr pcbRead = Marshal.AllocHGlobal(sizeof(int));
            Marshal.WriteInt32(pcbRead, 0);

            // The whole buffer is zeroed first so the zero-byte search below cannot pick up bytes
            // left from an earlier call.
            System.Array.Clear(buffer, 0, buffer.Length);
            try
            {
                // Čtení ze zapouzdřeného IStreamu
                inner.Read(buffer, count, pcbRead);

                // hledání nulového znaku uvnitř
                bytesRead = Marshal.ReadInt32(pcbRead);
                if (bytesRead == 0)
                {
                    // Only when no count was reported: it is taken as the position of the first
                    // zero byte, which at the end of the stream is 0.
                    bytesRead = Array.IndexOf<byte>(buffer, 0);
                    if (bytesRead == -1)
                    {
                        // No zero byte means the buffer was filled completely.
                        bytesRead = buffer.Length;
                    }
                }
            }
            catch (Exception ex)
            {
                // Read errors are logged and rethrown: a 0 would pass for the end of the stream.
                valvivex.logger.Logger.Exception(ex, false);
                throw;
            }
            finally
            {
                Marshal.FreeHGlobal(pcbRead);
            }
            return bytesRead;
        }

        /// <summary>
        ///    Přesune se na určitou pozici v proudu.
        /// </summary>
        /// <param name="offset">
        ///    Posun vůči výchozímu bodu.
        /// </param>
        /// <param name="origin">
        ///    Výchozí bod posunu.
        /// </param>
        /// <returns>
        ///    64 bit dlouhé celé číslo.
        /// </returns>
        public override long Seek(long offset, SeekOrigin origin)
        {
            // These values match the COM STREAM_SEEK constants expected by IStream.Seek.
            const int STREAM_SEEK_SET = 0;
            const int STREAM_SEEK_CUR = 1;
            const int STREAM_SEEK_END = 2;

            int dwOrigin;
            switch (origin)
            {
                case SeekOrigin.Begin:
                    dwOrigin = STREAM_SEEK_SET;
                    break;
                case SeekOrigin.Current:
                    dwOrigin = STREAM_SEEK_CUR;
                    break;
                case SeekOrigin.End:
                    dwOrigin = STREAM_SEEK_END;
                    break;
                default:
                    throw new ArgumentException("Neplatný parametr origin", "origin");
            }
            IntPtr plibNewPosition;
            plibNewPosition = Marshal.AllocHGlobal(sizeof(long));
            try
            {
                inner.Seek(offset, dwOrigin, plibNewPosition);
                return Marshal.ReadInt64(plibNewPosition);
            }
            finally
            {
                Marshal.FreeHGlobal(plibNewPosition);
            }
        }

        /// <summary>
        ///    Změna délky proudu. Není podporována.
        /// </summary>
        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        ///    Zápisem se předají data do zapouzdřeného IStream.
        /// </summary>
        /// <param name="buffer">
        ///    Buffer s daty k zápisu.
        /// </param>
        /// <param name="offset">
        ///    Pozice v bufferu, od které se zapisuje.
        /// </param>
        /// <param name="count">
        ///    Počet bajtů, které mají být zapsány.
        /// </param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (count <= 0) return;
            if (offset > 0)
            {
                // IStream.Write has no offset parameter, so the requested slice is copied into its
                // own array first.
                byte[] data = new byte[count];
                System.Array.Copy(buffer, offset, data, 0, data.Length);
                inner.Write(data, data.Length, IntPtr.Zero);
            }
            else
            {
                inner.Write(buffer, count, IntPtr.Zero);
            }
        }
    }
}
