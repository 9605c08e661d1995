namespace norvavia.CSharp.Script.Controls.CSharpEditor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp;
    using Microsoft.CodeAnalysis.CSharp.Syntax;

    public static partial class CSharpScriptEditor
    {
        /// <summary>
        /// Completion names at offset, the position just after the typed character, in code compiled
        /// against the reference files: after a dot the members of the namespace or type before it,
        /// or the instance members and extension methods of the value before it, otherwise every
        /// name in scope there. Distinct and sorted; empty where nothing applies.
        /// </summary>
        public static List<string> Prompt(string code, int offset, string[] references)
        {
            SyntaxTree tree = CSharpSyntaxTree.ParseText(code);
            CSharpCompilation compilation = CSharpCompilation.Create("Prompt", new[] { tree },
                references.Select(x => MetadataReference.CreateFromFile(x)),
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            SemanticModel model = compilation.GetSemanticModel(tree);

            int position = Math.Max(0, offset - 1);
            SyntaxToken token = tree.GetRoot().FindToken(position);
            IEnumerable<ISymbol> symbols;

            if (token.IsKind(SyntaxKind.DotToken))
            {
                ExpressionSyntax left = token.Parent is MemberAccessExpressionSyntax
                    ? ((MemberAccessExpressionSyntax)token.Parent).Expression
                    : (token.Parent as QualifiedNameSyntax)?.Left;
                if (left == null)
                    return new List<string>();

                ISymbol leftSymbol = model.GetSymbolInfo(left).Symbol;
                if (leftSymbol is INamespaceSymbol)
                    symbols = model.LookupNamespacesAndTypes(position, (INamespaceSymbol)leftSymbol);
                else if (leftSymbol is ITypeSymbol)
                    symbols = model.LookupStaticMembers(position, (ITypeSymbol)leftSymbol);
                else
                {
                    ITypeSymbol type = model.GetTypeInfo(left).Type;
                    if (type == null || type.TypeKind == TypeKind.Error)
                        return new List<string>();
                    symbols = model.LookupSymbols(position, type, includeReducedExtensionMethods: true).Where(x => !x.IsStatic && x.Kind != SymbolKind.NamedType);
                }
            }
            else
                symbols = model.LookupSymbols(position);

            return symbols.Where(x => x.CanBeReferencedByName).Select(x => x.Name).Distinct().OrderBy(x => x, StringComparer.Ordinal).ToList();
        }
    }
}
