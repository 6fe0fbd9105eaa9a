/*
 * Reads values from a Windows INI file through the kernel32 GetPrivateProfileString call, falling
 * back to a caller-supplied default when nothing is found. The path is fixed when the object is
 * built, and each call to Read re-opens the file by that path.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace CamadaMetadados
{
    public class INIFile
    {
        private string filePath;
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section,string key,string def,StringBuilder retVal,int size,string filePath);

        /// <summary>
        /// FilePath is a separate auto-property; the constructor does not set it, and Read does not
        /// use it.
        /// </summary>
        public string FilePath { get; set; }

	    public INIFile(string filePath)
	    {
            this.filePath = filePath;
	    }

        /// <summary>
        /// Returns retDefault whenever the lookup yields an empty string, so a missing section, a
        /// missing key and a key set to an empty value all give the same result.
        /// </summary>
        public string Read(string section, string key, string retDefault)
        {
            StringBuilder temp = new StringBuilder(255);
            // The buffer holds 255 characters, so the API copies at most 254 characters of a
            // longer value and drops the rest. The API's own default is an empty string, which
            // lets the length check below detect that nothing was read.
            GetPrivateProfileString(section, key, "", temp, 255, this.filePath);
            if (temp.Length == 0)
                return retDefault;
            else
                return temp.ToString();
        }
    }
}
