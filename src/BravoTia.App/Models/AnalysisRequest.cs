/*
 * Analysis request whose Address is read as a URL or as a local file, depending on its kind.
 */
namespace BravoTia.App.Models;

public enum AnalysisSourceKind
{
    Online,
    LocalFile,
}

public sealed record AnalysisRequest(AnalysisSourceKind SourceKind, string Address);
