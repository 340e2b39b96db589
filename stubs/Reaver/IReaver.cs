// Stand-in for the native diagnostics engine "reaver": the engine contract the host calls.
namespace reaver
{
    public interface IReaver
    {
        Common.optionalString setting(string basename, string key);
        ILocale locale();
        bool setLocale(string language);
        Common.optionalString localizedString(string stringId, bool percentRendered);
        Common.optionalString localizedString(string basename, string key);
        optionalVersion version();
        Common.optionalString operatingSystem();
        Common.optionalString cpuArchitecture();

        bool enumerate(bool force);
        optionalDevice deviceTree();
        optionalDevice deviceTree(string xmlFilter);
        Common.optionalString systemInformationGuid();
        IAlert_Vector alerts();
        optionalVectorUint8 saveEnumerationData();
        bool loadEnumerationData(Common.VectorUint8 data);
        bool clearEnumerationData();
        ISystemChange_Vector systemChanges(System.DateTime fromTime, System.DateTime toTime);

        bool registerEnumerationObserver(IEnumerationObserver observer);
        bool registerScriptObserver(IScriptObserver observer);
        bool startRealtime();
        bool pauseRealtime();
        bool resumeRealtime();

        bool runScript(Common.optionalString xml, Common.optionalString deviceId);
        bool runScripts(Common.String_Vector xmlScripts, Common.optionalString deviceId);
        IScriptSpec scriptSpec(IScriptProvider provider);
        bool scriptRunning();
        bool abortCurrentScript();

        bool checkAuthentication();
        bool checkSystemIdle();
        bool closeConnection();
        void setClientProcessId(uint processId);
        Common.optionalInt runExecutableAsProcessUser(uint processId, bool elevated, bool continueIfElevationFails, string absolutePath, Common.String_Vector arguments);
        Common.optionalInt runExecutableWithUserImpersonation(string absolutePath, Common.String_Vector arguments);

        bool applyXmlDiagLogAppender(string fileNameBaseFilter, string fileNameSysinfoFilter, string fileNameOutputXML, bool includeInternalProperties);
        bool removeAllAppliedXmlDiagLogAppenders();
        bool flushXmlDiagLogAppenders();
    }
}
