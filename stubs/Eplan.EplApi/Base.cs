// Заглушка API Eplan (Eplan.EplApi.Base): сообщения и прогресс Eplan выводятся в консоль.
using global::System;

namespace Eplan.EplApi.Base
{
    public enum EnumDecisionType { eOkDecision }

    public enum EnumDecisionReturn { eOK }

    public enum MessageLevel { MLOK }

    public class Decider
    {
        /// <summary>
        /// Prints the text to the console and returns defaultAnswer without asking, where Eplan
        /// shows a decision dialog to the user.
        /// </summary>
        public EnumDecisionReturn Decide(EnumDecisionType type, string text, string title, EnumDecisionReturn buttons, EnumDecisionReturn defaultAnswer)
        {
            Console.WriteLine($"[{title}] {text}");
            return defaultAnswer;
        }
    }

    public class BaseException : Exception
    {
        public BaseException(string message, MessageLevel level) : base(message) { }

        public void FixMessage()
        {
            Console.WriteLine("Системное сообщение: " + Message);
        }
    }

    public class Progress
    {
        public Progress(string name) { }
        public void SetTitle(string title) => Console.WriteLine("Прогресс: " + title);
        public void SetAllowCancel(bool allowCancel) { }
        public void ShowImmediately() { }
        public void BeginPart(double percent, string text) => Console.WriteLine($"Прогресс: {text} ({percent})");
        public void EndPart() { }
        public void EndPart(bool final) { }
        public bool Canceled() => false;
    }
}
