using System;
using System.IO;
using xEngine.Framework;

namespace peldaBex
{
    /// <summary>
    /// Temporary files for reports: streams and byte arrays to and from files in the temp folder,
    /// and PDF printing to a local printer.
    /// </summary>
    public class APFileIO
    {
        /// <summary>
        /// A file: its full name, its folder and its name without folder and extension.
        /// </summary>
        public class FileInfo
        {
            public string fullFile;
            public string path;
            public string nameonly;
        }

        private Logger m_log;

        public APFileIO(Logger log_)
        {
            m_log = log_;
        }

        /// <summary>
        /// A new, empty file with a unique name and the given extension in the temp folder.
        /// </summary>
        public FileInfo CreateFile(string ext_)
        {
            string path = Path.GetTempPath();
            string name = Guid.NewGuid().ToString("N");
            FileInfo fi = new FileInfo
            {
                path = path,
                nameonly = name,
                fullFile = Path.Combine(path, name + "." + ext_)
            };
            File.WriteAllBytes(fi.fullFile, new byte[0]);
            return fi;
        }

        /// <summary>
        /// Writes the whole stream, from its start, to a new temp file.
        /// </summary>
        public FileInfo StreamToFile(Stream stream_, string ext_)
        {
            FileInfo fi = CreateFile(ext_);
            File.WriteAllBytes(fi.fullFile, StreamToByte(stream_));
            return fi;
        }

        /// <summary>
        /// The whole stream from its start; the stream is left at its start again.
        /// </summary>
        public byte[] StreamToByte(Stream stream_)
        {
            stream_.Position = 0;
            using (MemoryStream ms = new MemoryStream())
            {
                stream_.CopyTo(ms);
                stream_.Position = 0;
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Up to count_ bytes from offset_; bufferLength_ is the number read, 0 at the end of the
        /// stream.
        /// </summary>
        public byte[] StreamToByte(Stream stream_, int offset_, int count_, out int bufferLength_)
        {
            byte[] buffer = new byte[count_];
            stream_.Position = offset_;
            bufferLength_ = 0;
            int read;
            while (bufferLength_ < count_ && (read = stream_.Read(buffer, bufferLength_, count_ - bufferLength_)) > 0)
                bufferLength_ += read;
            return buffer;
        }

        public byte[] FileToByte(string file_)
        {
            return File.ReadAllBytes(file_);
        }

        public MemoryStream FileToMemoryStream(string file_)
        {
            return new MemoryStream(File.ReadAllBytes(file_));
        }

        public void DeleteFile(string file_)
        {
            try
            {
                File.Delete(file_);
            }
            catch (Exception e)
            {
                if (m_log != null)
                    m_log.Error("Could not delete " + file_ + ": " + e.Message);
            }
        }

        /// <summary>
        /// Sends the PDF to the local printer of that name.
        /// </summary>
        public bool PrintPdf(Stream pdf_, string printerName_)
        {
            if (Printer.Spooler.Write(printerName_, "report.pdf", StreamToByte(pdf_)) != null)
                return true;
            if (m_log != null)
                m_log.Error("Printer " + printerName_ + " did not take the report");
            return false;
        }
    }
}
