/*
 * The text read from one UDF file, with the path it came from.
 */
namespace BradaVo;

public sealed record UdfDocument(string SourcePath, string Text);
