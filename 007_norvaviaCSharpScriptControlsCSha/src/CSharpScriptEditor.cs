/*
 * Static helpers for a WPF C# script editor. They float the document panel, connect AvalonEdit
 * typing to code completion, and rebuild a script's signature after edits. Completion and rebuild
 * both wrap the user's code in a generated namespace and static class, built from the editor's
 * "Using" text, the project name and the script's local path. Both collect references from the
 * Reference nodes in the project's Application.moddc and from every DLL under its References
 * folder. UpdateProject reads the first method's signature with Roslyn, rebinds or drops
 * design-board connections by parameter name, then compiles in memory with CodeDom and logs the
 * results through "Application.LogToOutput" broadcasts.
 */
namespace norvavia.CSharp.Script.Controls.CSharpEditor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    using norvavia.LIB;
    using norvavia.LIB.Class;
    using norvavia.LIB.UI;

    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp;
    using Microsoft.CodeAnalysis.Text;

    using ICSharpCode.AvalonEdit;
    using ICSharpCode.AvalonEdit.CodeCompletion;
    using System.Linq;
    using System.Xml;
    using System.Text;
    using Microsoft.CSharp;

    public static partial class CSharpScriptEditor
    {
        /// <summary>
        /// Floats the layout root's active AvalonDock content. Its screen position and size come
        /// from the nearest enclosing design board, or from the document view when no board is
        /// found.
        /// </summary>
        public static void PopupDocumentPanel(IGeneralObject documentObj)
        {
            IGeneralObject csharpScriptObj = documentObj.TryGetMember("CSharpScriptObject") as IGeneralObject;
            UserControl scriptControl = csharpScriptObj.TryGetMember("View") as UserControl;

            // The upward search starts from the script view's parent, not from the document view.
            DependencyObject parentWindow = VisualTreeHelper.GetParent(scriptControl);

            UserControl documentUserControl = documentObj.TryGetMember("View") as UserControl;

            Point point = documentUserControl.PointToScreen(new Point(0, 0));
            // The default size is the document view minus 200 pixels each way. For a 1000x800 view
            // this gives 800 wide by 600 high.
            double height = documentUserControl.ActualHeight - 200;
            double width = documentUserControl.ActualWidth - 200;

            // The loop stops before testing the topmost element, because it requires that element
            // to have a parent of its own.
            while (VisualTreeHelper.GetParent(parentWindow) != null)
            {
                if (parentWindow is norvavia.LIB.UI.IDesignBoard)
                {
                    try
                    {
                        FrameworkElement parentElement = parentWindow as FrameworkElement;
                        height = parentElement.ActualHeight - 200;
                        width = parentElement.ActualWidth - 200;
                        point = parentElement.PointToScreen(new Point(0, 0));
                    }
                    catch(Exception ex)
                    {
                        // The board's size was already assigned before the failing call, so only
                        // the position falls back to the document view.
                        point = documentUserControl.PointToScreen(new Point(0, 0));
                    }
                   
                    break;
                }
                
                parentWindow = VisualTreeHelper.GetParent(parentWindow);
            }

            // The second walk moves up before testing, so the first element it checks is the
            // document view's grandparent.
            DependencyObject parent = VisualTreeHelper.GetParent(documentUserControl);
            while (parent != null)
            {
                parent = VisualTreeHelper.GetParent(parent);
                if (parent is Xceed.Wpf.AvalonDock.Controls.LayoutPanelControl)
                {
                    Xceed.Wpf.AvalonDock.Controls.LayoutPanelControl panelControl = parent as Xceed.Wpf.AvalonDock.Controls.LayoutPanelControl;
                    double topOffSet = 100;
                    double leftOffSet = 100;
                    // A negative size means the source was under 200 pixels. For a height of 150
                    // the result is -50, so the full 150 is used with a smaller 20-pixel offset
                    // instead of 100.
                    if (height < 0)
                    {
                        height = documentUserControl.ActualHeight;
                        topOffSet = 20;
                    }
                    if (width < 0)
                    {
                        width = documentUserControl.ActualWidth;
                        leftOffSet = 20;
                    }
                    // The content that floats is the layout root's active content, which is read
                    // from the model rather than taken from the document object passed in.
                    panelControl.Model.Root.ActiveContent.FloatingTop = point.Y + topOffSet;
                    panelControl.Model.Root.ActiveContent.FloatingLeft = point.X + leftOffSet;
                    panelControl.Model.Root.ActiveContent.FloatingWidth = width;
                    panelControl.Model.Root.ActiveContent.FloatingHeight = height;
                    panelControl.Model.Root.ActiveContent.Float();
                    break;
                }

            }
        }

        /// <summary>
        /// Stores the TextEditor that raised the routed event, together with its TextArea, into the
        /// two variables. If the source is not a TextEditor, neither variable is written.
        /// </summary>
        public static void GetEditorTextArea(Object eventArgs, IVariable textEditor, IVariable textArea)
        {
            TextEditor editor = (eventArgs as RoutedEventArgs).OriginalSource as TextEditor;

            if (editor != null)
            {
                textEditor.Value = editor;
                textArea.Value = editor.TextArea;
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree. It returns the first TextEditor named
        /// "UsingEditor" or "CodeEditor", or null if there is none. An editor with any other name
        /// is not returned, but its children are still searched.
        /// </summary>
        private static TextEditor FindTextEditor(DependencyObject control)
        {

            int count = VisualTreeHelper.GetChildrenCount(control);

            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(control, i);
                if (child != null && child is TextEditor)
                {
                    TextEditor ctr = child as TextEditor;

                    if (ctr.Name == "UsingEditor")
                        return ctr;
                    if (ctr.Name == "CodeEditor")
                        return ctr;
                }

                TextEditor find = FindTextEditor(child);

                if (find != null)
                    return find;
            }

            return null;
        }

        /// <summary>
        /// Removes the suffix once, only when the string ends with it. For example, "Main.cs" with
        /// ".cs" becomes "Main", while "Main.txt" is returned unchanged.
        /// </summary>
        public static string RemoveFromEnd(this string s, string suffix)
        {
            if (s.EndsWith(suffix))
            {
                return s.Substring(0, s.Length - suffix.Length);
            }
            return s;
        }

        public static void OnTextEntering(Object eventArgs, TextEditor editor, CompletionWindow completionWindow)
        {
            // The event payload is an object array whose second element is the text composition
            // arguments.
            object[] args = eventArgs as object[];

            TextCompositionEventArgs e = args[1] as TextCompositionEventArgs;

            // With a completion window open, a typed symbol such as '(' or ';' first inserts the
            // selected item and is then typed after it. Letters and digits keep filtering the
            // list, and a space neither commits nor filters.
            if (e.Text.Length > 0 && completionWindow != null)
            {
                if (!char.IsLetterOrDigit(e.Text[0]) && e.Text[0] != ' ')
                {
                    completionWindow.CompletionList.RequestInsertion(e);
                }
            }
        }

        /// <summary>
        /// Opens a completion window when the caret follows a dot or the first letter of a word.
        /// The editor object's project data is used to build the wrapped source and the reference
        /// list passed to Prompt.
        /// </summary>
        public static void OnTextEntered(Object eventArgs, TextEditor editor, IVariable completionWindow, IGeneralObject scriptControl)
        {
            int offSet = editor.CaretOffset;

            // Typing 'x' after a space, or at the start of the text, passes this check; typing 'y'
            // right after 'x' does not. Any dot passes.
            if ((char.IsLetter(editor.Text[offSet - 1])
                && (offSet == 1 || !char.IsLetterOrDigit(editor.Text[offSet - 2])))
                  || editor.Text[offSet - 1] == '.')
            {
                IGeneralObject editorObj = scriptControl.TryGetMember("Editor") as IGeneralObject;

                if (editorObj == null)
                    return;

                object[] args = eventArgs as object[];

                // The first array element is the text area that the new window attaches to.
                ICSharpCode.AvalonEdit.Editing.TextArea textArea = args[0] as ICSharpCode.AvalonEdit.Editing.TextArea;
                TextCompositionEventArgs e = args[1] as TextCompositionEventArgs;

                string projectPath = editorObj.TryGetMember("ProjectPath") as string;
                DirectoryInfo referenceDirInfo = new DirectoryInfo(projectPath + "\\References");
                string norvaviaCSharpLogicDLL = Path.GetFileName(projectPath) + ".CSharp.Script.dll";

                List<string> dllFiles = new List<string>();
                
                FindAllDLLFiles(referenceDirInfo, dllFiles);

                List<string> references = new List<string>();

                // Setting XmlResolver to null stops the loader from fetching external DTDs or
                // entities referenced by the project file.
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(Path.Combine(projectPath, "Application.moddc"));

                // Names of references that are not DLLReference are resolved against the directory
                // that holds the core runtime library.
                string location = Path.GetDirectoryName(typeof(object).Assembly.Location);

                XmlNodeList dllNodes = doc.SelectNodes("Config/DesignInfo/CSharp/Reference");

                foreach (XmlNode node in dllNodes)
                {
                    string dllPath; 
                        
                    // DLLReference names are relative to the directory above the project folder.
                    // The Uri and GetFullPath steps normalize segments such as "..\lib\a.dll" into
                    // an absolute local path.
                    if(node.Attributes["Type"].Value == "DLLReference")
                    {
                        dllPath = Path.Combine(Path.GetDirectoryName(projectPath), node.Attributes["Name"].Value);
                        dllPath = Path.GetFullPath(new Uri(dllPath).LocalPath);
                    }
                    else
                        dllPath = Path.Combine(location, node.Attributes["Name"].Value);

                    // A missing reference is only logged, so completion still runs with the files
                    // that do exist.
                    if (File.Exists(dllPath))
                        references.Add(dllPath); 
                    else
                        BroadcastService.BroadcastToAllListerner("Application.LogToOutput", new object[] { "Log", "Can't find reference file: " + dllPath });
                }

                // DLLs from the References folder are added after the configured ones, without any
                // check for duplicates between the two lists.
                foreach (var dllFile in dllFiles)
                {
                    var source = dllFile;
                    var filename = Path.GetFileName(source);
                    references.Add(dllFile);
                }

                var variables = editorObj.TryGetMember("EditorVariables") as Dictionary<string, string>;
                // Spaces and dots become underscores, so a project called "My.App" yields the
                // namespace root "My_App".
                var scriptAssemblyName = Path.GetFileNameWithoutExtension(editorObj.TryGetMember("ProjectPath") as string).Replace(' ', '_').Replace('.', '_');
                var path = editorObj.TryGetMember("LocalPath") as string;

                // The directory part of the local path becomes namespace segments. For
                // "Scripts\Math\Add.cs" this gives namespace "My_App.Scripts.Math" and class
                // "Add".
                var scriptNamespace = Path.GetDirectoryName(path).Replace('\\', '.');

                var scriptClass = Path.GetFileNameWithoutExtension(path).Replace(' ', '_').Replace('.', '_');

                var code = variables["Using"] 
                    + "\nnamespace " + scriptAssemblyName + "." + scriptNamespace
                    + "\n{\nstatic public class " + scriptClass + "\n{\n";

                // The caret position is shifted by the length of the generated prefix, so it
                // points at the same character inside the wrapped source.
                int offset = offSet + code.Length;

                code = code + editor.Text + "\n}\n}";

                // Prompt receives the whole wrapped source, the shifted caret and the reference
                // paths, and returns the completion item strings.
                var output = Prompt(code, offset, references.ToArray());

                if (output != null && output.Count > 0)
                {
                    var completion = new CompletionWindow(textArea);

                    IList<ICompletionData> data = completion.CompletionList.CompletionData;

                    foreach (var s in output)
                        data.Add(new AvalonEditCompletionData(s));

                    // After a letter the window starts one before the caret, so the typed first
                    // letter lies inside its range and is replaced by the chosen item; after a dot
                    // it starts at the caret, so the dot stays.
                    completion.StartOffset = editor.Text[offSet - 1] == '.' ? offSet : offSet - 1;

                    // When the typed character is a letter or digit, the item matching the typed
                    // text is preselected.
                    if (char.IsLetterOrDigit(e.Text[0]))
                        completion.CompletionList.SelectItem(e.Text);

                    completion.Show();
                    completion.Topmost = true;
                    completion.Closed += delegate
                    {
                        completion = null;
                    };
                    // The window is stored in the shared variable so that OnTextEntering can
                    // commit its selection on the next symbol typed.
                    completionWindow.Value = completion;
                }
            }
        }

        /// <summary>
        /// Recursively collects .dll paths, case-insensitively. Files in a folder are taken before
        /// its subfolders, and a file whose name was already collected is skipped. For example,
        /// References\a.dll wins over References\x\A.DLL.
        /// </summary>
        private static void FindAllDLLFiles(DirectoryInfo referenceDirInfo, List<string> fileList)
        {
            foreach (System.IO.FileInfo file in referenceDirInfo.GetFiles())
            {
                if(file.Extension.ToLower() == ".dll")
                {
                    string find = fileList.FirstOrDefault(x => Path.GetFileName(x).ToLower() == file.Name.ToLower());

                    if(find == null)
                        fileList.Add(file.FullName);
                }
            }

            foreach (DirectoryInfo subdir in referenceDirInfo.GetDirectories())
            {
                FindAllDLLFiles(subdir, fileList);
            }
        }

        /// <summary>
        /// Returns the editor object, or null when the script control has none. The method first
        /// gathers the signature, then the connections, then the build results, in that order.
        /// </summary>
        public static IGeneralObject UpdateProject(IGeneralObject scriptControl, bool isUpdated)
        {
            IGeneralObject editorObj = scriptControl.TryGetMember("Editor") as IGeneralObject;

            if (editorObj == null)
                return editorObj;

            // Only an explicit update marks the editor dirty; with false the rebuild leaves
            // IsDirty untouched.
            if (isUpdated)
                editorObj.TrySetMember("IsDirty", true);

            string projectPath = editorObj.TryGetMember("ProjectPath") as string;
            var variables = editorObj.TryGetMember("EditorVariables") as Dictionary<string, string>;

            DirectoryInfo referenceDirInfo = new DirectoryInfo(Path.Combine(projectPath + "\\References"));

            string projectName = Path.GetFileNameWithoutExtension(projectPath);
            // Spaces and dots would break the generated namespace and class identifiers, so the
            // names are sanitized, as in OnTextEntered.
            projectName = projectName.Replace(' ', '_');

            projectName = projectName.Replace('.', '_');

            var path = editorObj.TryGetMember("LocalPath") as string;
            var scriptNamespace = Path.GetDirectoryName(path).Replace('\\', '.');

            var scriptClass = Path.GetFileNameWithoutExtension(path);
            scriptClass = scriptClass.Replace(' ', '_');
            scriptClass = scriptClass.Replace('.', '_');

            var norvaviaCSharpLogicDLL = Path.Combine(projectName + ".CSharp.Script.dll");

            var code = variables["Using"]
            + "\nnamespace " + projectName + "." + scriptNamespace
            + "\n{\nstatic public class " + scriptClass + "\n{\n";

            var line = code.Split('\n').Length - 1;

            code = code + (scriptControl.TryGetMember("CSharpCodes")).ToString() + "\n}\n}";

            // The Roslyn tree is used only to read symbols; its diagnostics are never inspected.
            SyntaxTree tree = CSharpSyntaxTree.ParseText(code);

            CSharpCompilationOptions baseComplationOptions = new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary);

            List<MetadataReference> references = new List<MetadataReference>();

            XmlDocument doc = new XmlDocument(); 
            doc.XmlResolver = null;
            doc.Load(Path.Combine(projectPath, "Application.moddc"));

            string location = Path.GetDirectoryName(typeof(object).Assembly.Location);

            XmlNodeList dllNodes = doc.SelectNodes("Config/DesignInfo/CSharp/Reference");

            foreach (XmlNode node in dllNodes)
            {
                string dllPath;

                if (node.Attributes["Type"].Value == "DLLReference")
                {
                    dllPath = Path.Combine(Path.GetDirectoryName(projectPath), node.Attributes["Name"].Value);
                    dllPath = Path.GetFullPath(new Uri(dllPath).LocalPath);
                }
                else
                    dllPath = Path.Combine(location, node.Attributes["Name"].Value);

                if(File.Exists(dllPath))
                    references.Add(MetadataReference.CreateFromFile(dllPath));
                else
                    BroadcastService.BroadcastToAllListerner("Application.LogToOutput", new object[] { "Log", "Can't find reference file: " + dllPath });
            }

            List<string> dllFiles = new List<string>();
            FindAllDLLFiles(referenceDirInfo, dllFiles);

            foreach (var dllFile in dllFiles)
            {
                var source = dllFile;
                var filename = Path.GetFileName(source);

                references.Add(MetadataReference.CreateFromFile(source));
            }

            // The compilation exists to obtain a semantic model of the wrapped code; it is never
            // emitted.
            CSharpCompilation compilation = CSharpCompilation.Create("TempCompilation",
                syntaxTrees: null,
                references: null, 
                options: baseComplationOptions).AddSyntaxTrees(tree).AddReferences(references);

            // The search starts from the first member of the global namespace, which is expected
            // to be the generated namespace chain.
            IMethodSymbol method = FindFirstMethod(compilation.Assembly.GlobalNamespace.GetMembers().First());

            // Name and Function are both set to the first method's name, and UpdateParameters
            // later looks the method up by that same name.
            scriptControl.TrySetMember("Name", method.Name);
            scriptControl.TrySetMember("Function", method.Name);

            var retObj = scriptControl.TryGetMember("Return") as IGeneralObject;

            retObj.TrySetMember("TypeName", (method.ReturnType).ToString());

            // The previous parameters are kept only to carry over per-parameter settings that
            // match by name.
            var origParameters = scriptControl.TryGetMember("Parameters") as ICollection<IGeneralObject>;

            var parameters = new ObservableCollection<IGeneralObject>();
            
            // Each parameter becomes a new GeneralObject. Type holds the display name, "&" for out
            // parameters and ", " followed by the assembly identity. TypeName holds a shorter
            // readable form.
            foreach (var parm in method.OriginalDefinition.Parameters)
            {

                var pm = new GeneralObject();

                IGeneralObject p = origParameters.FirstOrDefault(obj => ((obj.TryGetMember("Name"))).ToString().Equals(parm.Name));

                pm.InitMember("Name", parm.Name);

                if (parm.Type.Kind == SymbolKind.ArrayType)
                {
                    if (parm.RefKind == RefKind.Out)
                    {
                        var at = parm.Type as IArrayTypeSymbol;
                        // For an array, the identity comes from the element type's assembly. For
                        // example, "out int[]" becomes "int[]&" followed by the assembly identity
                        // of int.
                        pm.InitMember("Type", parm.Type.ToDisplayString() + "&, " + at.ElementType.ContainingAssembly.Identity);
                        pm.InitMember("TypeName", parm.Type.ToDisplayString() + "&");
                    }
                    else
                    {
                        var at = parm.Type as IArrayTypeSymbol;

                        pm.InitMember("Type", parm.Type.ToDisplayString() + ", " + at.ElementType.ContainingAssembly.Identity);
                        pm.InitMember("TypeName", parm.Type.ToDisplayString());
                    }
                }
                else
                {
                    if (parm.RefKind == RefKind.Out)
                    {
                        pm.InitMember("Type", parm.Type.ToDisplayString() + "&, " + parm.Type.ContainingNamespace.ContainingAssembly.Identity);
                        pm.InitMember("TypeName", parm.Type.ToDisplayString() + "&");
                    }
                    else
                    {
                        pm.InitMember("Type", parm.Type.ToDisplayString() + ", " + parm.Type.ContainingNamespace.ContainingAssembly.Identity);
                        // For a class whose base type is generic, TypeName is the class name plus
                        // the base's type arguments. For example, a parameter of class MyList :
                        // List<int> is shown as "MyList<Int32>".
                        if (parm.Type.TypeKind == TypeKind.Class && parm.Type.BaseType != null && parm.Type.BaseType.TypeArguments.Length > 0)
                        {
                            StringBuilder typeNameWithGenericParameters = new StringBuilder(parm.Type.Name);
                            typeNameWithGenericParameters.Append("<");

                            int argCount = 0;
                            foreach (var t in parm.Type.BaseType.TypeArguments)
                            {
                                if (argCount != 0)
                                    typeNameWithGenericParameters.Append(",");

                                typeNameWithGenericParameters.Append(t.Name);
                                argCount++;
                            }
                            typeNameWithGenericParameters.Append(">");
                            pm.InitMember("TypeName", typeNameWithGenericParameters.ToString());


                        }
                        else if (parm.Type.TypeKind == TypeKind.Error)
                        {
                            // Unresolved types keep their full display string, because such a type
                            // has no reliable short name.
                            pm.InitMember("TypeName", parm.Type.ToDisplayString());
                        }
                        else
                            pm.InitMember("TypeName", parm.Type.Name);
                        
                    }

                }

                pm.InitMember("Out", parm.RefKind == RefKind.Out);

                // A parameter that matches an old one by name keeps its Id, Trigger and
                // DefaultValue. A new name gets a fresh Guid, Trigger false and an empty
                // DefaultValue.
                if (p != null)
                {
                    pm.InitMember("Id", p.TryGetMember("Id"));
                    pm.InitMember("Trigger", p.TryGetMember("Trigger"));
                    pm.InitMember("DefaultValue", p.TryGetMember("DefaultValue"));
                }
                else
                {
                    pm.InitMember("Id", Guid.NewGuid());
                    pm.InitMember("Trigger", false);
                    pm.InitMember("DefaultValue", "");
                }

                parameters.Add(pm);
            }

            var connectionList = editorObj.TryGetMember("ConnectionCollection") as ObservableCollection<FrameworkElement>;

            var obsoleteConnections = new ObservableCollection<IConnection>();
            var reconfigConnections = new ObservableCollection<IConnection>();

            // The board item is the FrameworkElement whose DataContext is this script control, or
            // null when none is found.
            var designBoardItem = FindDesignBordItem(editorObj.TryGetMember("ItemCollection") as ObservableCollection<FrameworkElement>, scriptControl);

            foreach (var con in connectionList)
            {
                var connectionItem = con as IConnection;

                // Connections that start at the return value's connector, or end at a connector
                // bound to the script control itself, are left unchanged.
                if (((FrameworkElement)connectionItem.StartConnector).DataContext == retObj)
                    continue;
                if (((FrameworkElement)connectionItem.EndConnector).DataContext == scriptControl)
                    continue;

                // For a connection leaving this item, the old connector's name is looked up among
                // the new parameters. On a match the model is swapped and the connector reference
                // cleared; otherwise the connection is marked for removal.
                if ((object)connectionItem.StartItem == designBoardItem)
                {
                    var gp = ((FrameworkElement)connectionItem.StartConnector).DataContext as IGeneralObject;

                    if (gp.TryGetMember("Name") != null)
                    {
                        //find a new parameter that has name == old connector name
                        var oldParameterName = (gp.TryGetMember("Name")).ToString();
                        var p = parameters.FirstOrDefault(obj => ((obj.TryGetMember("Name"))).ToString().Equals(oldParameterName));

                        if (p != null)
                        {
                            connectionItem.StartConnectorModel = p;
                            connectionItem.StartConnector = null;
                            reconfigConnections.Add(connectionItem);
                        }
                        else
                            obsoleteConnections.Add(connectionItem);
                    }
                    else
                        obsoleteConnections.Add(connectionItem);
                }

                // The same name matching is applied to connections that arrive at this item.
                if ((object)connectionItem.EndItem == designBoardItem)
                {
                    var gp = ((FrameworkElement)connectionItem.EndConnector).DataContext as IGeneralObject;
                    if (gp.TryGetMember("Name") != null)
                    {
                        //find a new parameter that has name == old connector name
                        var oldParameterName = (gp.TryGetMember("Name")).ToString();
                        var p = parameters.FirstOrDefault(obj => ((obj.TryGetMember("Name"))).ToString().Equals(oldParameterName));

                        if (p != null)
                        {
                            connectionItem.EndConnector = null;
                            connectionItem.EndConnectorModel = p;
                            reconfigConnections.Add(connectionItem);
                        }
                        else
                            obsoleteConnections.Add(connectionItem);
                    }
                    else
                        obsoleteConnections.Add(connectionItem);
                }

            }

            // Parameters is replaced before the reconfigured connections call Update, so they see
            // the new parameter objects.
            scriptControl.TrySetMember("Parameters", parameters);
            foreach (var o in obsoleteConnections)
            {
                var con = o as IConnection;
                connectionList.Remove(con as FrameworkElement);
            }

            foreach (var r in reconfigConnections)
            {
                var con = r as IConnection;
                con.Update();
            }
            // A second compile with CodeDom produces a loadable in-memory assembly, which
            // UpdateParameters reflects over.
            CSharpCodeProvider codeProvider = new CSharpCodeProvider();

            var compilerparams = new System.CodeDom.Compiler.CompilerParameters();

            // The output panel is cleared first, so it shows only this build's messages.
            BroadcastService.BroadcastToAllListerner("Application.LogToOutput", new object[] { "Clear", "" });

            foreach (XmlNode node in dllNodes)
            {
                string dllPath;

                if (node.Attributes["Type"].Value == "DLLReference")
                {
                    dllPath = Path.Combine(Path.GetDirectoryName(projectPath), node.Attributes["Name"].Value);
                    dllPath = Path.GetFullPath(new Uri(dllPath).LocalPath);
                }
                else
                    dllPath = Path.Combine(location, node.Attributes["Name"].Value);

                if (File.Exists(dllPath))
                    compilerparams.ReferencedAssemblies.Add(dllPath);
                else
                    BroadcastService.BroadcastToAllListerner("Application.LogToOutput", new object[] { "Log", "Can't find reference file: " + dllPath });
            }

            foreach (var dllFile in dllFiles)
            {
                var source = dllFile;
                var filename = Path.GetFileName(source);

                compilerparams.ReferencedAssemblies.Add(source);
            }

            compilerparams.GenerateExecutable = false;
            compilerparams.GenerateInMemory = true;

            var results = codeProvider.CompileAssemblyFromSource(compilerparams, new string[] { code });

            var memberDisplayInfo = scriptControl.TryGetMember("MemberDisplayInfo") as IGeneralObject;

            // CodeDom's Errors collection also holds warnings, so any warning marks CodeError
            // "True" and takes this branch.
            if (results.Errors.Count > 0)
            {
                memberDisplayInfo.TrySetMember("CodeError", "True");
                BroadcastService.BroadcastToAllListerner("Application.LogToOutput", new object[] { "Log", "Error building " + scriptControl.TryGetMember("Function") });
                foreach (System.CodeDom.Compiler.CompilerError CompErr in results.Errors)
                {
                    var linet = CompErr.Line;

                    if (linet > line)
                        linet -= line;

                    BroadcastService.BroadcastToAllListerner("Application.LogToOutput", new object[] { "Log", "line:" + linet +
                        " colum:" + CompErr.Column +
                        " error:" + CompErr.ErrorText });

                }
            }
            else
            {
                // CodeError becomes "False" only when the parameter types are also written back;
                // otherwise it keeps its previous value.
                if (UpdateParameters(scriptControl, results.CompiledAssembly))
                {
                    memberDisplayInfo.TrySetMember("CodeError", "False");
                    BroadcastService.BroadcastToAllListerner("Application.LogToOutput", new object[] { "Log", (scriptControl.TryGetMember("Function") as string) + " building successfully " });
                }
            }

            return editorObj;
        }

        /// <summary>
        /// Writes each parameter's runtime assembly-qualified type name over the Roslyn-built Type.
        /// It looks the method up by the Function name on the assembly's first type. This relies on
        /// Parameters having the same order and count as the method's parameters, which holds
        /// because both come from the same source.
        /// </summary>
        private static bool UpdateParameters(IGeneralObject scriptControl, Assembly assembly)
        {
            var types = assembly.GetTypes();
            System.Reflection.MethodInfo method = types[0].GetMethod(scriptControl.TryGetMember("Function") as string);

            if (method == null)
            {
                BroadcastService.BroadcastToAllListerner("Application.LogToOutput", new object[] { "Log", "No Function Found." });
                return false;
            }
            try
            {
                var inputparms = method.GetParameters();
                var retParm = method.ReturnParameter;

                var parms = scriptControl.TryGetMember("Parameters") as ObservableCollection<IGeneralObject>;

                for (int i = 0; i < inputparms.Length; i++)
                {
                    parms[i].TrySetMember("Type", inputparms[i].ParameterType.AssemblyQualifiedName);
                }

                return true;
            }
            catch (Exception e)
            {
                // An index or reflection failure is logged and reported as false instead of being
                // thrown to the caller.
                BroadcastService.BroadcastToAllListerner("Application.LogToOutput", new object[] { "Log", "Update Parameters Error:" + e.Message });
                return false;
            }
        }

        /// <summary>
        /// Compares each DataContext by reference and returns the first match, or null when no item
        /// is bound to the object.
        /// </summary>
        private static FrameworkElement FindDesignBordItem(ObservableCollection<FrameworkElement> itemList, IGeneralObject itemObje)
        {
            foreach (var obj in itemList)
            {
                if (obj.DataContext == itemObje)
                    return obj;
            }

            return null;
        }
        /// <summary>
        /// Descends through the first member of each nested namespace, then returns the first
        /// method of the type it reaches. Because the wrapper class is static, it has no implicit
        /// instance constructor that could be found first. A type without methods has its nested
        /// types searched recursively, and null is returned when nothing is found.
        /// </summary>
        private static IMethodSymbol FindFirstMethod(INamespaceOrTypeSymbol symbol)
        {
            while (symbol.Kind == SymbolKind.Namespace)
            {
                symbol = System.Linq.ImmutableArrayExtensions.First(symbol.GetMembers()) as INamespaceOrTypeSymbol;
            }
            if (symbol.Kind == SymbolKind.NamedType)
            {
                foreach (var member in symbol.GetMembers())
                {
                    if (member.Kind == SymbolKind.Method)
                        return member as IMethodSymbol;
                }
            }
            foreach (var namedTypeSymbol in symbol.GetTypeMembers())
            {
                var method = FindFirstMethod(namedTypeSymbol);
                if (method != null)
                    return method;
            }
            return null;
        }
    }
}
