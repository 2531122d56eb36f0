using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;
using valvivex.logger;

namespace EldaBex
{
    /// <summary>
    /// Výjimka s vlastní nápovědou
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class UserException : VALVIVEXException
    {
        private string helpParam;
        /// <summary>
        /// AssociateIndex is the default help command, matching the DefaultValue attribute on
        /// HelpCommand.
        /// </summary>
        private HelpNavigator helpCommand = HelpNavigator.AssociateIndex;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="message">Zpráva zobrazená uživateli</param>
        public UserException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="message">Zpráva zobrazená uživateli</param>
        /// <param name="helpParam">Parametr pro nápovědu</param>
        public UserException(string message, string helpParam)
            : base(message)
        {
            HelpParam = helpParam;
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="message">Zpráva zobrazená uživateli</param>
        /// <param name="innerException">Vnitřní výjimka, která vedla k obecné výjimce</param>
        public UserException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="message">Zpráva zobrazená uživateli</param>
        /// <param name="innerException">Vnitřní výjimka, která vedla k obecné výjimce</param>
        /// <param name="helpParam">Parametr pro nápovědu</param>
        public UserException(string message, Exception innerException, string helpParam)
            : base(message, innerException)
        {
            HelpParam = helpParam;
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="info">Paramatery serializace</param>
        /// <param name="context">Kontext serializace</param>
        protected UserException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // The names "HelpCommand" and "HelpParam" must match the ones written in
            // GetObjectData, or deserialization fails.
            HelpCommand = (HelpNavigator)info.GetValue("HelpCommand", typeof(HelpNavigator));
            HelpParam = info.GetString("HelpParam");
        }

        /// <summary>
        /// Konstruktor bez parametrů je nepodporován. Je nutné uvádět vždy alespoň typ výjimky.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("You should always specify an error message.", false)]
        public UserException()
            : base("Unknown exception occurred")
        {
        }

        /// <summary>
        /// This is overridden only to attach DefaultValue(null), and get and set go straight to the
        /// base.
        /// </summary>
        [DefaultValue(null)]
        public override string HelpLink
        {
            get
            {
                return base.HelpLink;
            }

            set
            {
                base.HelpLink = value;
            }
        }

        /// <summary>
        /// Příkaz, se kterým bude vyvolána nápověda
        /// </summary>
        [DefaultValue(HelpNavigator.AssociateIndex)]
        public HelpNavigator HelpCommand
        {
            get { return helpCommand; }
            set { helpCommand = value; }
        }

        /// <summary>
        /// Parametr nápovědy
        /// </summary>
        [DefaultValue(null)]
        public string HelpParam
        {
            get { return helpParam; }
            set { helpParam = value; }
        }

        /// <summary>
        /// Uloží data výjimky pro serializaci.
        /// </summary>
        /// <param name="info">
        ///    Paramatery serializace
        /// </param>
        /// <param name="context">
        ///    Kontext serializace
        /// </param>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Immediate callers must hold the serialization formatter permission named by the
            // LinkDemand attribute.
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            base.GetObjectData(info, context);

            // These are written after the base data, and the serialization constructor reads the
            // two values back by the same names.
            info.AddValue("HelpCommand", HelpCommand, typeof(HelpNavigator));
            info.AddValue("HelpParam", HelpParam, typeof(string));
        }
    }
}
