namespace ITSMessage.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ITSMessage.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string DescriptionF8ForWin10
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10AR
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10AR", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10CS
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10CS", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10DA
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10DA", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10DE
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10DE", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10EL
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10EL", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10ES
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10ES", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10FI
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10FI", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10FR
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10FR", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10HE
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10HE", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10HR
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10HR", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10HU
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10HU", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10IT
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10IT", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10JA
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10JA", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10KO
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10KO", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10NB
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10NB", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10NL
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10NL", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10PL
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10PL", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10PT
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10PT", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10PTBR
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10PTBR", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10RO
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10RO", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10RU
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10RU", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10SK
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10SK", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10SL
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10SL", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10SR
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10SR", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10SV
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10SV", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10TR
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10TR", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10UK
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10UK", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10ZHCN
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10ZHCN", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin10ZHTW
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin10ZHTW", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11AR
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11AR", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11CS
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11CS", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11DA
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11DA", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11DE
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11DE", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11EL
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11EL", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11ES
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11ES", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11FI
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11FI", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11FR
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11FR", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11HE
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11HE", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11HR
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11HR", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11HU
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11HU", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11IT
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11IT", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11JA
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11JA", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11KO
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11KO", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11NB
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11NB", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11NL
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11NL", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11PL
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11PL", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11PT
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11PT", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11PTBR
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11PTBR", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11RO
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11RO", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11RU
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11RU", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11SK
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11SK", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11SL
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11SL", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11SR
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11SR", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11SV
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11SV", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11TR
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11TR", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11UK
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11UK", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11ZHCN
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11ZHCN", resourceCulture);
            }
        }

        public static string DescriptionF8ForWin11ZHTW
        {
            get
            {
                return ResourceManager.GetString("DescriptionF8ForWin11ZHTW", resourceCulture);
            }
        }

        public static string IntelligentCoolingSectionTitle
        {
            get
            {
                return ResourceManager.GetString("IntelligentCoolingSectionTitle", resourceCulture);
            }
        }

        public static string ToastTitleIntelligentCooling
        {
            get
            {
                return ResourceManager.GetString("ToastTitleIntelligentCooling", resourceCulture);
            }
        }
    }
}
