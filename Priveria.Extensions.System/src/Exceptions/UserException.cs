using System;

namespace Priveria.Extensions.System.Exceptions
{
    /// <summary>
    /// An error meant for the user: a title for the caption, a description under the message,
    /// and whether the user may ignore it.
    /// </summary>
    public interface IUserException
    {
        string Title { get; }

        string Description { get; }

        bool IsIgnorable { get; }
    }

    public class UserException : Exception, IUserException
    {
        public UserException(string message, string description, string title, bool isIgnorable = false, bool isLogged = false)
            : base(message)
        {
            this.Description = description;
            this.Title = title;
            this.IsIgnorable = isIgnorable;
        }

        public string Title { get; private set; }

        public string Description { get; private set; }

        public bool IsIgnorable { get; private set; }
    }
}
