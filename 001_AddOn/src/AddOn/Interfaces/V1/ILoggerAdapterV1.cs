/*
 * Declares a five-level logging contract in which every message carries a string id and an int
 * version alongside its text.
 */
namespace AddOn.Interfaces.V1
{
    public interface ILoggerAdapterV1
    {
        void Debug(string id, int version, string msg);
        void Info(string id, int version, string msg);
        void Warn(string id, int version, string msg);
        void Error(string id, int version, string msg);
        void Fatal(string id, int version, string msg);
    }
}
