// Stand-in for the AvalonEdit text editor (ICSharpCode.AvalonEdit), which the registry does not
// serve: only the members the script editor calls, as plain WPF controls. It is WPF and cannot run
// under Mono.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : Control
    {
        public TextEditor()
        {
            TextArea = new TextArea();
        }

        public TextArea TextArea { get; private set; }

        public string Text
        {
            get { return TextArea.Document.Text; }
            set { TextArea.Document.Text = value; }
        }

        public int CaretOffset
        {
            get { return TextArea.CaretOffset; }
            set { TextArea.CaretOffset = value; }
        }
    }
}

namespace ICSharpCode.AvalonEdit.Document
{
    public interface ISegment
    {
        int Offset { get; }
        int Length { get; }
    }

    public class TextSegment : ISegment
    {
        public int Offset { get; set; }
        public int Length { get; set; }
    }

    public class TextDocument
    {
        public string Text { get; set; } = "";

        public void Replace(ISegment segment, string text)
        {
            Text = Text.Substring(0, segment.Offset) + text + Text.Substring(segment.Offset + segment.Length);
        }
    }
}

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea : Control
    {
        public TextDocument Document { get; } = new TextDocument();

        public int CaretOffset { get; set; }
    }
}

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    public interface ICompletionData
    {
        string Text { get; }

        void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs);
    }

    public class CompletionList : ListBox
    {
        public CompletionList()
        {
            ItemsSource = CompletionData;
            DisplayMemberPath = "Text";
        }

        public IList<ICompletionData> CompletionData { get; } = new ObservableCollection<ICompletionData>();

        public event EventHandler InsertionRequested;

        /// <summary>
        /// Selects the first item whose text starts with the given text.
        /// </summary>
        public void SelectItem(string text)
        {
            SelectedItem = CompletionData.FirstOrDefault(x => x.Text.StartsWith(text, StringComparison.OrdinalIgnoreCase));
        }

        public void RequestInsertion(EventArgs e)
        {
            EventHandler handler = InsertionRequested;
            if (handler != null)
                handler(this, e);
        }
    }

    /// <summary>
    /// Completion popup for the text from StartOffset to the caret; inserting the selected item
    /// replaces that text and closes the window.
    /// </summary>
    public class CompletionWindow : Window
    {
        public CompletionWindow(TextArea textArea)
        {
            CompletionList = new CompletionList();
            Content = CompletionList;
            CompletionList.InsertionRequested += (sender, e) =>
            {
                ICompletionData item = CompletionList.SelectedItem as ICompletionData;
                if (item != null)
                    item.Complete(textArea, new TextSegment { Offset = StartOffset, Length = textArea.CaretOffset - StartOffset }, e);
                Close();
            };
        }

        public CompletionList CompletionList { get; private set; }

        public int StartOffset { get; set; }
    }
}
