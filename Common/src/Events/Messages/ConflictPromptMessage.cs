/*
 * Message carrying a file name, its directory, a user and a boolean flag. The constructor fills
 * all four, and each stays settable afterwards.
 */
namespace Common.Events.Messages
{
    public class ConflictPromptMessage
    {
        public ConflictPromptMessage(string fileName, string directory, string user, bool toggle)
        {
            FileName = fileName;
            Directory = directory;
            User = user;
            Toggle = toggle;
        }

        public string FileName { get; set; }

        public string Directory { get; set; }

        public string User { get; set; }

        public bool Toggle { get; set; }
    }
}
