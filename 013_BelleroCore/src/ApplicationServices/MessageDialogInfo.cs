using System.Globalization;
using Bellero.Core.Localization;

namespace Bellero.Core.ApplicationServices
{
    /// <summary>
    /// Holds the <see cref="MessageDialog" /> information like  message, title, yes/no buttons,
    /// show cancel etc..
    /// </summary>
    public class MessageDialogInfo
    {
        /// <summary>
        /// Gets or sets the title. This title is shown in Title of the window
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the caption. This caption is shown in content of the window
        /// </summary>
        public string Caption { get; set; }
        /// <summary>
        /// Body text; shown as the caption when Caption is blank, see GetCaptionValue.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the dialog buttons.
        /// </summary>
        /// <value>
        /// The dialog buttons.
        /// </value>
        public MessageDialogButtonGroup DialogButtons { get; set; }

        /// <summary>
        /// Gets or sets the default button.
        /// </summary>
        /// <value>
        /// The default button.
        /// </value>
        public MessageDialogResult DefaultButton { get; set; }

        /// <summary>
        /// Gets or sets the dialog image.
        /// </summary>
        /// <value>
        /// The dialog image.
        /// </value>
        public MessageDialogImage Image { get; set; }

        /// <summary>
        /// Gets the <see cref="Caption"/> if its not null or empty,<br/>
        /// otherwise <see cref="Message"/>
        /// </summary>
        /// <returns></returns>
        public string GetCaptionValue()
        {
            // Blank means null, empty or whitespace only. Caption "" with Message "Saved" gives
            // "Saved" here and an empty string from GetMessageValue, so the text is not shown
            // twice.
            return string.IsNullOrWhiteSpace(this.Caption) ? this.Message : this.Caption;
        }

        /// <summary>
        ///  Only return <see cref="Message"/> if the <see cref="Caption"/> is not null or empty,<br/>
        ///  otherwise returns empty string
        /// </summary>
        /// <returns></returns>
        public string GetMessageValue()
        {
            return string.IsNullOrWhiteSpace(this.Caption) ? string.Empty : this.Message;
        }

        /// <summary>
        /// Creates a MessageDialogInfo with the <see cref="LocalizationTextProvider"/> used to fetch the actual strings </summary>
        /// <param name="messageKey">This is the message key that will be fetched from the localised text</param>
        /// <param name="titleKey">This is the title key that will be fetched from the localised text</param>
        /// <param name="messageDialogImage">Details about the dialog image</param>
        /// <param name="buttonGroup">This property defines which group of buttons this message dialog should show.</param>
        /// <param name="localizationAssembly">Optional. By default the localisation assembly will use the Main Localization, but can be changed to whatever is defined in the localized assembly name</param>
        /// <returns>MessageInformation Dialog</returns>
        public static MessageDialogInfo CreateWithLocalization(string messageKey, string titleKey, MessageDialogImage messageDialogImage, MessageDialogButtonGroup buttonGroup = MessageDialogButtonGroup.OK, string localizationAssembly = "Bellero.Main.Localization")
        {
            // Format is called with no arguments, so braces in the localized text must be doubled
            // or it throws FormatException. DefaultButton is not set and stays Unknown.
            return new MessageDialogInfo()
            {
                Message = string.Format(CultureInfo.InvariantCulture, LocalizationTextProvider.Default.GetLocalizedText(localizationAssembly,messageKey)),
                Title = LocalizationTextProvider.Default.GetLocalizedText(localizationAssembly, titleKey),
                DialogButtons = buttonGroup,
                Image = messageDialogImage
            };
        }

        /// <summary>
        /// Sets DefaultButton, unlike CreateWithLocalization; no localization is done here.
        /// </summary>
        public static MessageDialogInfo Create(string message, string title, MessageDialogResult messageDialogResult, MessageDialogButtonGroup buttonGroup, MessageDialogImage messageDialogImage)
        {
            return new MessageDialogInfo()
            {
                Message = message,
                Title = title,
                DefaultButton = messageDialogResult,
                DialogButtons = buttonGroup,
                Image = messageDialogImage
            };
        }
    }
}
