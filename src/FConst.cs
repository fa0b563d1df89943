/*
 * Holds the process-wide state shared by the device classes: one static driver handle per
 * supported device family, the connection settings and flags read by the driver code, and small
 * helpers for padding text, converting to hex and logging. The Atol and Atol10 classes read and
 * replace fr_atol and fr_atol10 directly, so only one device of each kind is active at a time.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Text;
using DrvFRLib;
using MercuryCom;
using FprnM1C;
using Atol.Drivers10.Fptr;

namespace KKT
{
    public static class FConst
    {
        public const string key = @"HKEY_CURRENT_USER\SOFTWARE\Kkt";
        public static System.IO.Ports.SerialPort fr_viki = null; // global port object 



        public static MercuryCom.OfdFPDriver fr_mercury = null; // global port object

        public static DrvFRLib.DrvFR fr_shtrih = null; // global port object
        public static DrvFRLib.DrvFR fr_shtrihfr = null; // global port object
        
        public static FprnM1C.FprnM8 fr_atol = null; // global port object
        public static global::Atol.Drivers10.Fptr.IFptr fr_atol10 = null;


        // variable
        public static string fr_str_comport = "";
        public static int fr_baud = 0;
        public static string fr_device = "";
        public static int fr_timeout = 3000;

        /// <summary>
        /// Atol.init2 copies this into the driver's Model property, and it keeps its last value
        /// when a device code is not recognised.
        /// </summary>
        public static int atol_model = 51;
        public static int http_port = 9091;

        public static string dto10 = "";
        /// <summary>
        /// Atol10.sale runs its link check only while this equals "yes".
        /// </summary>
        public static string check_conn_before_print = "yes";


        public static string padd_left(string str, int len)
        {
            string new_str = str;
            while (new_str.Length < len)
                new_str = " " + new_str;
            return new_str;
        }
        public static string padd_right(string str, int len)
        {
            string new_str = str;
            while (new_str.Length < len)
                new_str = new_str + " ";
            return new_str;
        }
        /// <summary>
        /// Adds spaces to the right and then the left in turn until the length is reached, so an
        /// odd gap puts the extra space on the right: "ab" padded to 5 becomes " ab  ".
        /// </summary>
        public static string padd_all(string str, int len)
        {
            string new_str = str;
            while (new_str.Length < len)
            {
                new_str = new_str + " ";
                if (new_str.Length < len)
                    new_str = " " + new_str;
            }
            return new_str;
        }
        /// <summary>
        /// Returns the ASCII bytes as uppercase hex with no separators, so "AB" becomes "4142".
        /// Characters outside ASCII are encoded as '?'.
        /// </summary>
        public static string convert_to_16(string str)
        {
            string new_str = "";
            byte[] fr = Encoding.ASCII.GetBytes(str);
            new_str = BitConverter.ToString(fr).Replace("-", string.Empty);
            return new_str;
        }
        /// <summary>
        /// Appends a timestamped line to debug.txt beside the executing assembly, creating the file
        /// if it is missing.
        /// </summary>
        public static void log(String s)
        {
            File.AppendAllText(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\debug.txt", DateTime.Now.ToString() + " " + s + "\r\n");
        }
    }
}
