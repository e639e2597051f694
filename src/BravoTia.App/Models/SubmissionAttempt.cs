/*
 * Records for portal links and submission results, with localized texts and a URL string.
 */
namespace BravoTia.App.Models;

public sealed record PortalLink(LocalizedText Name, LocalizedText Description, string Url);

public sealed record SubmissionAttempt(LocalizedText Engine, LocalizedText Status, LocalizedText Message, string Endpoint);
