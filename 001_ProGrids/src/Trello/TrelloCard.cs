/*
 * Declares an exception type with format-string constructors that run string.Format on the
 * message, plus a card record. Several card fields hold the literal text "null" by default rather
 * than a null reference.
 */
using System;

namespace Trello
{
    public class TrelloException : Exception
    {
        public TrelloException() { }

        public TrelloException(string message) : base(message) { }

        public TrelloException(string format, params object[] args) : base(string.Format(format, args)) { }

        public TrelloException(string message, Exception innerException) : base(message, innerException) { }

        public TrelloException(string format, Exception innerException, params object[] args) : base(string.Format(format, args), innerException) { }
    }

    public class TrelloCard
    {
        public string name = string.Empty;
        public string desc = string.Empty;
        public string due = "null";
        public string idList = string.Empty;
        public string urlSource = "null";
        public string id = "null";
    }
}
