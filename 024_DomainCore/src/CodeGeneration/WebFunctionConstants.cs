/*
 * Names for the web viewer's page and theme settings and their output. These cover setting paths,
 * colour role names in PascalCase and camelCase, output folders, and header and footer image files
 * and keys.
 */
namespace Domain.Core.CodeGeneration
{
    public static class WebFunctionConstants
    {
        /// <summary>
        /// Setting paths under WebFunction.WebViewer: PageSettings holds header and footer
        /// pictures, and Theme holds the colours.
        /// </summary>
        public const string WebFunctionEnableHeaderPictureVisibility = "WebFunction.WebViewer.PageSettings.HeaderPictureVisibility";
        public const string WebFunctionEnableFooterPictureVisibility = "WebFunction.WebViewer.PageSettings.FooterPictureVisibility";
        public const string WebFunctionEnableHeaderPicture = "WebFunction.WebViewer.PageSettings.HeaderPicture";
        public const string WebFunctionEnableFooterPicture = "WebFunction.WebViewer.PageSettings.FooterPicture";
        public const string WebFunctionEnableMainColors = "WebFunction.WebViewer.Theme.MainColors";
        public const string WebFunctionEnableFunctionalColors = "WebFunction.WebViewer.Theme.FunctionalColors";
        /// <summary>
        /// PascalCase colour role names; each has a camelCase twin below with the same spelling,
        /// such as Primary and primary or SecondaryVariant and secondaryVariant.
        /// </summary>
        public const string WebFunctionEnablePrimary = "Primary";
        public const string WebFunctionEnablePrimaryVariant = "PrimaryVariant";
        public const string WebFunctionEnableSecondary = "Secondary";
        public const string WebFunctionEnableSecondaryVariant = "SecondaryVariant";
        public const string WebFunctionEnableError = "Error";
        public const string WebFunctionEnableText = "Text";
        /// <summary>
        /// Relative output folders written with forward slashes, which .NET path APIs accept as
        /// separators on both Windows and Unix.
        /// </summary>
        public const string WebFunctionOutputImagesPath = "webviewer/imgs";
        public const string WebFunctionOutputCssPath = "webviewer/css";
        public const string WebFunctionEnablePrimaryKey = "primary";
        public const string WebFunctionEnablePrimaryVariantKey = "primaryVariant";
        public const string WebFunctionEnableSecondaryKey = "secondary";
        public const string WebFunctionEnableSecondaryVariantKey = "secondaryVariant";
        public const string WebFunctionEnableErrorKey = "error";
        public const string WebFunctionEnableTextKey = "text";
        public const string WebFunctionHeaderPicture = "HeaderPicture";
        public const string WebFunctionHeaderImageFile = "header01.png";
        public const string WebFunctionFooterImageFile = "footer01.png";
        /// <summary>
        /// Each path is /imgs/ followed by the matching file name above; imgs is also the last
        /// segment of WebFunctionOutputImagesPath.
        /// </summary>
        public const string WebFunctionHeaderImageFilePath = "/imgs/header01.png";
        public const string WebFunctionFooterImageFilePath = "/imgs/footer01.png";
        /// <summary>
        /// camelCase keys for header and footer image URL and visibility, in the same style as the
        /// colour keys.
        /// </summary>
        public const string WebFunctionEnableHeaderPictureKey = "headerImageUrl";
        public const string WebFunctionEnableHeaderPictureVisibilityKey = "headerImageVisibility";
        public const string WebFunctionEnableFooterPictureKey = "footerImageUrl";
        public const string WebFunctionEnableFooterPictureVisibilityKey = "footerImageVisibility";
    }
}
