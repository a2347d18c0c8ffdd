/// <summary>
/// Job outcome: still open, delivered, or failed.
/// </summary>
internal enum JobResult
{
    Open,
    Delivered,
    Failed
}
