namespace Garretor.Product.UI.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ProductResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ProductResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Properties.Resources", typeof(ProductResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static System.Drawing.Bitmap GarretorLogo {
            get {
                object obj = ResourceManager.GetObject("GarretorLogo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap MainLayoutPanel_BackgroundImage {
            get {
                object obj = ResourceManager.GetObject("MainLayoutPanel.BackgroundImage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Power {
            get {
                object obj = ResourceManager.GetObject("Power", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Repair {
            get {
                object obj = ResourceManager.GetObject("Repair", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string StrBtnCreate {
            get {
                return ResourceManager.GetString("StrBtnCreate", resourceCulture);
            }
        }
        
        public static string StrBtnUpdate {
            get {
                return ResourceManager.GetString("StrBtnUpdate", resourceCulture);
            }
        }
        
        public static string StrHintTxtProductId {
            get {
                return ResourceManager.GetString("StrHintTxtProductId", resourceCulture);
            }
        }
        
        public static string StrHintTxtProductName {
            get {
                return ResourceManager.GetString("StrHintTxtProductName", resourceCulture);
            }
        }
        
        public static string StrHintTxtQueryWords {
            get {
                return ResourceManager.GetString("StrHintTxtQueryWords", resourceCulture);
            }
        }
        
        public static string StrHintTxtRemark {
            get {
                return ResourceManager.GetString("StrHintTxtRemark", resourceCulture);
            }
        }
        
        public static string StrLoadedStateName {
            get {
                return ResourceManager.GetString("StrLoadedStateName", resourceCulture);
            }
        }
        
        public static string StrLogFormatAutoSaveError {
            get {
                return ResourceManager.GetString("StrLogFormatAutoSaveError", resourceCulture);
            }
        }
        
        public static string StrLogFormatCreate {
            get {
                return ResourceManager.GetString("StrLogFormatCreate", resourceCulture);
            }
        }
        
        public static string StrLogFormatCreateByCode {
            get {
                return ResourceManager.GetString("StrLogFormatCreateByCode", resourceCulture);
            }
        }
        
        public static string StrLogFormatCreateError {
            get {
                return ResourceManager.GetString("StrLogFormatCreateError", resourceCulture);
            }
        }
        
        public static string StrLogFormatDelete {
            get {
                return ResourceManager.GetString("StrLogFormatDelete", resourceCulture);
            }
        }
        
        public static string StrLogFormatDeleteByCode {
            get {
                return ResourceManager.GetString("StrLogFormatDeleteByCode", resourceCulture);
            }
        }
        
        public static string StrLogFormatDeleteError {
            get {
                return ResourceManager.GetString("StrLogFormatDeleteError", resourceCulture);
            }
        }
        
        public static string StrLogFormatLoad {
            get {
                return ResourceManager.GetString("StrLogFormatLoad", resourceCulture);
            }
        }
        
        public static string StrLogFormatLoadByCode {
            get {
                return ResourceManager.GetString("StrLogFormatLoadByCode", resourceCulture);
            }
        }
        
        public static string StrLogFormatSaveAuto {
            get {
                return ResourceManager.GetString("StrLogFormatSaveAuto", resourceCulture);
            }
        }
        
        public static string StrLogFormatSaveByCode {
            get {
                return ResourceManager.GetString("StrLogFormatSaveByCode", resourceCulture);
            }
        }
        
        public static string StrLogFormatSelectedRecipeDataNull {
            get {
                return ResourceManager.GetString("StrLogFormatSelectedRecipeDataNull", resourceCulture);
            }
        }
        
        public static string StrLogFormatSelectedRecipeNull {
            get {
                return ResourceManager.GetString("StrLogFormatSelectedRecipeNull", resourceCulture);
            }
        }
        
        public static string StrLogFormatSelectedRowNull {
            get {
                return ResourceManager.GetString("StrLogFormatSelectedRowNull", resourceCulture);
            }
        }
        
        public static string StrLogFormatSort {
            get {
                return ResourceManager.GetString("StrLogFormatSort", resourceCulture);
            }
        }
        
        public static string StrLogFormatUpdate {
            get {
                return ResourceManager.GetString("StrLogFormatUpdate", resourceCulture);
            }
        }
        
        public static string StrLogFormatUpdateByCode {
            get {
                return ResourceManager.GetString("StrLogFormatUpdateByCode", resourceCulture);
            }
        }
        
        public static string StrLogFormatUpdateError {
            get {
                return ResourceManager.GetString("StrLogFormatUpdateError", resourceCulture);
            }
        }
        
        public static string StrSave {
            get {
                return ResourceManager.GetString("StrSave", resourceCulture);
            }
        }
        
        public static string StrSaveFailed {
            get {
                return ResourceManager.GetString("StrSaveFailed", resourceCulture);
            }
        }
        
        public static string StrSaveSuccessed {
            get {
                return ResourceManager.GetString("StrSaveSuccessed", resourceCulture);
            }
        }
        
        public static string StrTableOrderNum {
            get {
                return ResourceManager.GetString("StrTableOrderNum", resourceCulture);
            }
        }
        
        public static string StrTipsConfirmLoad {
            get {
                return ResourceManager.GetString("StrTipsConfirmLoad", resourceCulture);
            }
        }
        
        public static string StrTipsContinueLoad {
            get {
                return ResourceManager.GetString("StrTipsContinueLoad", resourceCulture);
            }
        }
        
        public static string StrTipsDeleteConfirm {
            get {
                return ResourceManager.GetString("StrTipsDeleteConfirm", resourceCulture);
            }
        }
        
        public static string StrTipsDeleteError {
            get {
                return ResourceManager.GetString("StrTipsDeleteError", resourceCulture);
            }
        }
        
        public static string StrTipsLoadedCannotDelete {
            get {
                return ResourceManager.GetString("StrTipsLoadedCannotDelete", resourceCulture);
            }
        }
        
        public static string StrTipsLoadedCannotEdit {
            get {
                return ResourceManager.GetString("StrTipsLoadedCannotEdit", resourceCulture);
            }
        }
        
        public static string StrTipsLoadError {
            get {
                return ResourceManager.GetString("StrTipsLoadError", resourceCulture);
            }
        }
        
        public static string StrTipsPlsInputCorrectName {
            get {
                return ResourceManager.GetString("StrTipsPlsInputCorrectName", resourceCulture);
            }
        }
        
        public static string StrTipsPlsInputCorrectProductId {
            get {
                return ResourceManager.GetString("StrTipsPlsInputCorrectProductId", resourceCulture);
            }
        }
        
        public static string StrTipsPlsInputName {
            get {
                return ResourceManager.GetString("StrTipsPlsInputName", resourceCulture);
            }
        }
        
        public static string StrTipsPlsInputProductId {
            get {
                return ResourceManager.GetString("StrTipsPlsInputProductId", resourceCulture);
            }
        }
        
        public static string StrTipsSameError {
            get {
                return ResourceManager.GetString("StrTipsSameError", resourceCulture);
            }
        }
        
        public static string StrTipsSelectPlease {
            get {
                return ResourceManager.GetString("StrTipsSelectPlease", resourceCulture);
            }
        }
        
        public static string StrTipsTitle {
            get {
                return ResourceManager.GetString("StrTipsTitle", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap Warning {
            get {
                object obj = ResourceManager.GetObject("Warning", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
