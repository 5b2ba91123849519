namespace BoardClientLibrary
{
    public enum BoardMessageBoxImageEnum
    {
        None,
        Information,
        Exclamation,
        Error
    }

    /// <summary>A short message that the main window shows for a few seconds.</summary>
    public class Notification
    {
        public Notification(string message) : this(message, BoardMessageBoxImageEnum.Information) { }

        public Notification(string message, bool isError) : this(message, isError ? BoardMessageBoxImageEnum.Error : BoardMessageBoxImageEnum.Information) { }

        public Notification(string message, BoardMessageBoxImageEnum image)
        {
            Message = message;
            Image = image;
        }

        public string Message { get; private set; }

        public BoardMessageBoxImageEnum Image { get; private set; }

        /// <summary>The name of the image (under Utilities/BoardMessageBox/Images) that goes with the message.</summary>
        public string GetImageFileName()
        {
            switch (Image)
            {
                case BoardMessageBoxImageEnum.Error: return "Error";
                case BoardMessageBoxImageEnum.Exclamation: return "Exclamation";
                case BoardMessageBoxImageEnum.None: return "None";
                default: return "Info";
            }
        }
    }
}
