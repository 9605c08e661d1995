namespace norvavia.CSharp.Script.Controls.CSharpEditor
{
    using System;

    using ICSharpCode.AvalonEdit.CodeCompletion;
    using ICSharpCode.AvalonEdit.Document;
    using ICSharpCode.AvalonEdit.Editing;

    /// <summary>
    /// One name in the editor's completion window.
    /// </summary>
    public class AvalonEditCompletionData : ICompletionData
    {
        public AvalonEditCompletionData(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        /// <summary>
        /// Puts the name in place of the text being completed.
        /// </summary>
        public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
        {
            textArea.Document.Replace(completionSegment, Text);
        }
    }
}
