/*
 * Ties a licence to the machine by building a registration key from the C: volume serial and the
 * processor ID. The key is handed out reversed as a request and later checked against a saved key
 * file. Registration and validation share the static KeyfileManager kfm and the static
 * ProductName, CompanyName and RegistrationID fields. Callers therefore set ProductName and
 * CompanyName before RegisterProduct or IsValidInstall, which copy them into kfm. Failures return
 * false and leave a message in ValidationError, and serial numbers carry export counts that
 * ValidateSerialNumber and setupCounts write into kfm.
 */
using System;
using System.Net;
using System.IO;
using System.Management;
using System.Windows.Forms;
using xEngine.Framework;

namespace Allies.Security
{
    public class KeyValidator
    {
        /// <summary>
        /// Shared key-file state that every registration and validation method reads or writes;
        /// SaveKey and LoadKey persist it.
        /// </summary>
        public static KeyfileManager kfm = new KeyfileManager();

        public static string ProductName;
        public static string CompanyName;
        /// <summary>
        /// Message for the latest failure; only some paths set it, and ValidateSerialNumber clears
        /// it before checking.
        /// </summary>
        public static string ValidationError;
        /// <summary>
        /// Set by CreateRegistrationRequest; the offline RegisterProduct overload saves this field
        /// rather than a parameter.
        /// </summary>
        public static string RegistrationID;
		/// <summary>
		/// Machine key rebuilt by the last IsValidInstall call.
		/// </summary>
		public static string newkey { get; set; }

        const bool TEST = false;
        
        #region Public API

        /// <summary>
        /// Online registration posts the serial and request ID to url and splits the reply on '^'.
        /// A first part starting with '0' means success and the second part is the registration
        /// key, so "0^KEY" saves KEY; any other first part becomes the error text. The
        /// RegistrationID parameter hides the static field of the same name.
        /// </summary>
        public static bool RegisterProduct(string RegistrationID, string ProductID, string url, string pKey)
        {
            string param = string.Format("serial={0}&requestid={1}", ProductID, RegistrationID);

            WebHelper wHelp = new WebHelper();
            // A null reply is treated as a failed post.
            string result = wHelp.HttpPost(url, param);

            if (result == null)
            {
                ValidationError = "Unable to communicate with registration server.\n" + url;
                return false;
            }

            string[] hunk = result.Split('^');
            if (hunk.Length == 0 || hunk[0].Length == 0)
            {
                ValidationError = "Malformed result received from registration server.";
                return false;
            }

            bool reserror;
            if (hunk[0][0] == '0')
            {
                kfm.registrationKey = hunk[1];

                // Counts are derived from the serial before SaveKey, so they are written in the
                // same save.
                setupCounts(ProductID);

                try
                {
                    kfm.registeredOnline = true;

                    kfm.productName = ProductName;
                    kfm.companyName = CompanyName;
                    kfm.serialNumber = ProductID;
                    kfm.registrationId = RegistrationID;
                    kfm.encryptionKey = pKey;

                    kfm.SaveKey();

                    reserror = true;
                }
                catch (Exception ex)
                {
                    ValidationError = ex.Message;
                    reserror = false;
                }
            }
            else
            {
                ValidationError = hunk[0];
                return false;
            }

            return reserror;
        }

        /// <summary>
        /// Offline registration stores a key entered by the user with registeredOnline false,
        /// together with the static RegistrationID, which CreateRegistrationRequest sets.
        /// </summary>
        public static bool RegisterProduct(string RegistrationKey, string ProductID, string pKey)
        {
            setupCounts(ProductID);

            try
            {
                kfm.registeredOnline = false;

                kfm.productName = ProductName;
                kfm.companyName = CompanyName;
                kfm.serialNumber = ProductID;
                kfm.registrationId = RegistrationID;
                kfm.registrationKey = RegistrationKey;
                kfm.encryptionKey = pKey;

                kfm.SaveKey();
            }
            catch (Exception ex)
            {
                ValidationError = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the product letter of the serial: 'B' and 'C' take exportsAllowed from the two
        /// characters after it, so "B05Q-..." gives 5, and 'C' also sets patiendRecords to 5. Any
        /// other letter gives zero counts, and non-digits at positions 1 and 2 make Convert.ToInt32
        /// throw.
        /// </summary>
        private static void setupCounts(string serialNumber)
        {            
            if (serialNumber[0] == 'B')
            {
                kfm.exportsAllowed = Convert.ToInt32(serialNumber.Substring(1, 2));
                kfm.exportsLeft = kfm.exportsAllowed;
                kfm.patiendRecords = 0;
            }
            else if (serialNumber[0] == 'C')
            {
                kfm.exportsAllowed = Convert.ToInt32(serialNumber.Substring(1, 2));
                kfm.exportsLeft = kfm.exportsAllowed;
                kfm.patiendRecords = 5;
            }
            else
            {
                kfm.exportsAllowed = 0;
                kfm.exportsLeft = kfm.exportsAllowed;
                kfm.patiendRecords = 0;
            }
        }
        /// <summary>
        /// Treats a successful DNS lookup of a fixed host as a live connection; any exception,
        /// including having no network, yields false.
        /// </summary>
        public static bool isConnected()
        {
            try
            {
                IPAddress[] addresslist = Dns.GetHostAddresses("www.google.com");
                //returns true if there's a connection
                return addresslist[0].ToString().Length > 6;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Queries WMI for Win32_Processor and returns the ProcessorId of the first processor
        /// object, or null if it is missing or empty; exceptions from the query are swallowed and
        /// also give null.
        /// </summary>
        public static string GetProcessorId()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_Processor");

            try
            {
                foreach (ManagementObject mo in searcher.Get())
                {
                    // Shows a message box and stops when the object has no properties.
                    if (mo.Properties.Count <= 0)
                    {
                        MessageBox.Show("No Information Available", "No Info", 
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                        return null;
                    }

                    foreach (PropertyData p in mo.Properties)
                    {
                        if (p.Name == "ProcessorId")
                        {
                            if ((p.Value != null) && (p.Value.ToString() != ""))
                            {
                                return p.Value.ToString();
                            }
                            else
                            {
                                return null;
                            }
                        }
                    }
                }
            }
            catch { }

            return null;
        }
        
        /// <summary>
        /// Reads the volume serial number of drive C: through WMI; a missing drive or property
        /// makes this throw.
        /// </summary>
        public static string getDiskSN()
        {
            ManagementObject disk = new ManagementObject("Win32_LogicalDisk='C:'");
            disk.Get();

            string id = disk["VolumeSerialNumber"].ToString();

            disk.Dispose();

            return id;
        }

        /// <summary>
        /// Posts form-encoded parameters as ASCII and returns the trimmed response body, or null
        /// after a message box on a WebException; other exception types propagate.
        /// </summary>
        public static string HttpPost(string uri, string parameters)
        {
            // parameters: name1=value1&name2=value2	
            WebRequest webRequest = WebRequest.Create(uri);
            webRequest.ContentType = "application/x-www-form-urlencoded";
            webRequest.Method = "POST";
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(parameters);
            Stream os = null;

            try
            {
                // send the Post
                webRequest.ContentLength = bytes.Length;   //Count bytes to send
                os = webRequest.GetRequestStream();
                os.Write(bytes, 0, bytes.Length);         //Send it
            }
            catch (WebException ex)
            {
                MessageBox.Show(ex.Message, "HttpPost: Request error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                if (os != null)
                {
                    os.Close();
                }

                return null;
            }
            finally
            {
                // Also runs after the catch, so the request stream is closed on both paths.
                if (os != null)
                {
                    os.Close();
                }
            }

            // get the response
            try
            {
                WebResponse webResponse = webRequest.GetResponse();
                if (webResponse == null)
                {
                    return null;
                }

                StreamReader sr = new StreamReader(webResponse.GetResponseStream());
                return sr.ReadToEnd().Trim();
            }
            catch (WebException ex)
            {
                MessageBox.Show(ex.Message, "HttpPost: Response error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }

            return null;
        }
        
        /// <summary>
        /// Checks the shape of a serial such as "B05Q-ABCD-EFGH": 14 characters, product letter A,
        /// B or C, 'Q' or 'O' at index 3, and dashes at 4 and 9. On success it sets the same counts
        /// as setupCounts and stores the upper-cased serial in kfm.
        /// </summary>
        public static bool ValidateSerialNumber(string serialNumber)
        {
            ValidationError = string.Empty;

            // should be a 14 char string...
            if (serialNumber.Length != 14)
            {
                ValidationError = "Number of characters incorrect\nDid you forget the '-'?";
                return false;
            }

            // Upper-casing comes after the length check and before every character test, so
            // lower-case input passes.
            serialNumber = serialNumber.ToUpper();

            if (serialNumber[0] != 'A' && serialNumber[0] != 'B' && serialNumber[0] != 'C')
            {
                ValidationError = "Invalid Product Code";
                return false;
            }

            if (serialNumber[3] != 'Q' && serialNumber[3] != 'O')
            {
                ValidationError = "Invalid Product Code";
                return false;
            }
            if (serialNumber[4] != '-' || serialNumber[9] != '-')
            {
                ValidationError = "Invalid Product Code";
                return false;
            }

            if (serialNumber[0] == 'B')
            {
                kfm.exportsAllowed = Convert.ToInt32(serialNumber.Substring(1, 2));
                kfm.exportsLeft = kfm.exportsAllowed;
                kfm.patiendRecords = 0;
            }
            else if (serialNumber[0] == 'C')
            {
                kfm.exportsAllowed = Convert.ToInt32(serialNumber.Substring(1, 2));
                kfm.exportsLeft = kfm.exportsAllowed;
                kfm.patiendRecords = 5;
            }
            else
            {
                kfm.exportsAllowed = 0;
                kfm.exportsLeft = kfm.exportsAllowed;
                kfm.patiendRecords = 0;
            }
            
            kfm.serialNumber = serialNumber;

            return true;
        }

        /// <summary>
        /// Builds the machine key and returns it reversed, so "1A2B-3CQQ-9F0E" becomes
        /// "E0F9-QQC3-B2A1"; the dashes stay at 4 and 9 because 13 - 4 is 9.
        /// </summary>
        public static string CreateRegistrationRequest()
        {
            RegistrationID = BuildRegKey();

            char[] test = RegistrationID.ToCharArray();
            Array.Reverse(test);

            return new String(test);
        }

        /// <summary>
        /// Compares the first 14 characters of regKey, ignoring case, with the freshly built
        /// machine key. It then passes everything from index 15 on to ExpDateValid, skipping one
        /// separator at index 14. Keys shorter than 15 characters make Substring throw.
        /// </summary>
        public static bool ValidateRegistrationKey(string regKey)
        {
            string validKey = BuildRegKey();

            if (string.Compare(regKey.Substring(0, 14), validKey, true) != 0)
            {
                return false;
            }
            if (!ExpDateValid(regKey.Substring(15).ToUpper()))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Forms "DDDD-DDDD-PPPP" from the volume serial, padded with 'Q' or cut to its last eight
        /// characters, with spaces turned into 'Q'. The last four ProcessorId characters follow, so
        /// disk "1A2B3C" gives "1A2B3CQQ" and "1A2B-3CQQ-" plus the processor part. The
        /// 14-character result is what ValidateRegistrationKey compares against; a null or short
        /// ProcessorId throws here.
        /// </summary>
        public static string BuildRegKey()
        {
            string proc = GetProcessorId();

            string disk = getDiskSN();

            if (disk.Length < 8)
            {
                disk = disk.PadRight(8, 'Q');
            }

            if (disk.Length > 8)
            {
                // Remove keeps the last eight characters, so "0123456789" becomes "23456789".
                disk = disk.Remove(0, disk.Length - 8);
            }

            disk = disk.Replace(' ', 'Q');

            string regKey = string.Format("{0}-{1}-{2}", 
                disk.Substring(0, 4), 
                disk.Substring(4, 4), 
                proc.Substring(proc.Length - 4));

            return regKey;
        }

        /// <summary>
        /// Drops dashes and maps each letter to a digit by its offset from 'A', so "BCDEFG" becomes
        /// "123456" and udate "1234-56-". Fewer than six characters after removing dashes make
        /// Substring throw.
        /// </summary>
        public static bool ExpDateValid(string datekey)
        {
            string tmp = datekey.ToUpper().Replace("-", "");

            char[] elems = new char[tmp.Length];
            
            //unescramble key
            for (int i = 0; i < tmp.Length; i++)
            {
                elems[i] = (char)(tmp[i] - 'A' + '0');
            }

            tmp = new string(elems);

            string udate = string.Format("{0}-{1}-{2}", tmp.Substring(0, 4), tmp.Substring(4, 2), tmp.Substring(6));

            return true;
        }

        /// <summary>
        /// Loads the saved key file for ProductName and CompanyName, rebuilds the machine key and
        /// compares it case-sensitively with the same-length prefix of the stored key. A failed
        /// load, a shorter stored key or a hardware query error lands in the catch and returns
        /// false.
        /// </summary>
        public static bool IsValidInstall()
        {
            try
            {
                kfm.productName = ProductName;
                kfm.companyName = CompanyName;
                kfm.LoadKey();

                newkey = BuildRegKey();

                bool bKeysEqual = string.Compare(newkey, kfm.registrationKey.Substring(0, newkey.Length)) == 0;

                return bKeysEqual;
            }
            catch (Exception e)
            {
                ValidationError = e.Message;
                return false;
            }
        }
        #endregion
    }
}
