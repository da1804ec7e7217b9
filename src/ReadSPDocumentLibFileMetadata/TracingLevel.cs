/*
 * Defines the tracing level names, ordered from ALL to OFF.
 */
namespace ReadSPDocumentLibFileMetadata
{
    /// <summary>
    /// Without explicit values, members number from zero (ALL) to six (OFF).
    /// </summary>
    public enum TracingLevel { ALL, DEBUG, INFO, WARN, ERROR, FATAL, OFF }
}
