/*
 * Plain data holder with two public, settable string properties and no behaviour of its own.
 */
using GalaSoft.MvvmLight;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Web;
using System.Web.Script.Serialization;
using ZalleLor;
using Newtonsoft.Json;

namespace ZalleLor
{
    public class ContactResponse2
    {
        /// <summary>
        /// Both properties stay null until something assigns them.
        /// </summary>
        public string data { get; set; }
        public string Msg { get; set; }
    }
} 
