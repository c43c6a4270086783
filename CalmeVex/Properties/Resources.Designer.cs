namespace CalmeVex.Properties {
    
    
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CalmeVex.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   AppInfo に類似した型 System.Drawing.Bitmap のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap AppInfo {
            get {
                object obj = ResourceManager.GetObject("AppInfo", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   jQuery_License に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string jQuery_License {
            get {
                return ResourceManager.GetString("jQuery_License", resourceCulture);
            }
        }
        
        /// <summary>
        ///   jqueryeasiejs_License に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string jqueryeasiejs_License {
            get {
                return ResourceManager.GetString("jqueryeasiejs_License", resourceCulture);
            }
        }
        
        /// <summary>
        ///   jQueryUI_License に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string jQueryUI_License {
            get {
                return ResourceManager.GetString("jQueryUI_License", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ManagedWifi_License に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string ManagedWifi_License {
            get {
                return ResourceManager.GetString("ManagedWifi_License", resourceCulture);
            }
        }
        
        /// <summary>
        ///   dravanorIcon に類似した型 System.Drawing.Bitmap のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap dravanorIcon {
            get {
                object obj = ResourceManager.GetObject("dravanorIcon", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   palroled に類似した型 System.Drawing.Bitmap のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap palroled {
            get {
                object obj = ResourceManager.GetObject("palroled", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   palroledgr に類似した型 System.Drawing.Bitmap のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap palroledgr {
            get {
                object obj = ResourceManager.GetObject("palroledgr", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   palroleds に類似した型 System.Drawing.Bitmap のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap palroleds {
            get {
                object obj = ResourceManager.GetObject("palroleds", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
    }
}
