namespace FENDANIA.Portal
{
    /// <summary>
    /// Values of IQIFunction.FunctionType (qi_Functions.FunctionType, 0 when the QI system sends none).
    /// </summary>
    public static class FunctionType
    {
        public const int Function = 0;
        public const int Content = 1;
        public const int OnlyForMemberPage = 2;
        public const int Module = 3;
        public const int AspxPage = 4;
    }

    /// <summary>
    /// Values of IQIFunction.ProgramType: what shows the function (0 when the QI system sends none).
    /// </summary>
    public static class ProgramType
    {
        /// <summary>a user control</summary>
        public const int Control = 0;
        /// <summary>a template</summary>
        public const int Template = 1;
        /// <summary>a text (UI text of the function)</summary>
        public const int Text = 2;
    }

    /// <summary>
    /// Values of IUser.Active.
    /// </summary>
    public enum UsersActive
    {
        NotValid = -1,
        NotActive = 0,
        Active = 1,
        /// <summary>not active until the registration is confirmed</summary>
        NotActiveTmp = 2
    }

    /// <summary>
    /// Values of ISyncStatusChangedEvent.ProcessStatus.
    /// </summary>
    public static class ProcessStatus
    {
        public const int Stopped = 0;
        public const int ProcessingOnline = 1;
        public const int Finished = 2;
    }
}
