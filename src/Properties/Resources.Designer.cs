namespace EldaBex.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EldaBex.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static System.Drawing.Icon Amicus {
            get {
                object obj = ResourceManager.GetObject("Amicus", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap btn_thumb {
            get {
                object obj = ResourceManager.GetObject("btn_thumb", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap btn_thumb_blue {
            get {
                object obj = ResourceManager.GetObject("btn_thumb_blue", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap CEE_2480x531_300dpi {
            get {
                object obj = ResourceManager.GetObject("CEE_2480x531_300dpi", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Icon VALVIVEX {
            get {
                object obj = ResourceManager.GetObject("VALVIVEX", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon Dentist {
            get {
                object obj = ResourceManager.GetObject("Dentist", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static string ErrorPage_html {
            get {
                return ResourceManager.GetString("ErrorPage.html", resourceCulture);
            }
        }
        
        internal static string home_html {
            get {
                return ResourceManager.GetString("home_html", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap icon_back {
            get {
                object obj = ResourceManager.GetObject("icon_back", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_forward {
            get {
                object obj = ResourceManager.GetObject("icon_forward", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_home {
            get {
                object obj = ResourceManager.GetObject("icon_home", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_navigate {
            get {
                object obj = ResourceManager.GetObject("icon_navigate", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_print_39x391 {
            get {
                object obj = ResourceManager.GetObject("icon_print_39x391", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_refresh {
            get {
                object obj = ResourceManager.GetObject("icon_refresh", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Info {
            get {
                object obj = ResourceManager.GetObject("Info", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap logo_1 {
            get {
                object obj = ResourceManager.GetObject("logo_1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap logo_cara {
            get {
                object obj = ResourceManager.GetObject("logo_cara", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap logo_kulate {
            get {
                object obj = ResourceManager.GetObject("logo_kulate", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap logo_kulate_pruhledne {
            get {
                object obj = ResourceManager.GetObject("logo_kulate_pruhledne", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap logo_kulate_pruhledne2 {
            get {
                object obj = ResourceManager.GetObject("logo_kulate_pruhledne2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap logo_kulate_pruhledne3 {
            get {
                object obj = ResourceManager.GetObject("logo_kulate_pruhledne3", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap logo_Synchronizing {
            get {
                object obj = ResourceManager.GetObject("logo_Synchronizing", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Icon Medicus {
            get {
                object obj = ResourceManager.GetObject("Medicus", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon Pcdent {
            get {
                object obj = ResourceManager.GetObject("Pcdent", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon Pcdoktor {
            get {
                object obj = ResourceManager.GetObject("Pcdoktor", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static string PRODUCT_NAME_FOR_AMICUS {
            get {
                return ResourceManager.GetString("PRODUCT_NAME_FOR_AMICUS", resourceCulture);
            }
        }
        
        internal static string PRODUCT_NAME_FOR_DENTIST {
            get {
                return ResourceManager.GetString("PRODUCT_NAME_FOR_DENTIST", resourceCulture);
            }
        }
        
        internal static string PRODUCT_NAME_FOR_MEDICUS {
            get {
                return ResourceManager.GetString("PRODUCT_NAME_FOR_MEDICUS", resourceCulture);
            }
        }
        
        internal static string PRODUCT_NAME_FOR_PCDENT {
            get {
                return ResourceManager.GetString("PRODUCT_NAME_FOR_PCDENT", resourceCulture);
            }
        }
        
        internal static string PRODUCT_NAME_FOR_PCDOKTOR {
            get {
                return ResourceManager.GetString("PRODUCT_NAME_FOR_PCDOKTOR", resourceCulture);
            }
        }
    }
}
