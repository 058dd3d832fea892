namespace Vortal.CommonLibrary.Entities.Logging
{
    public enum NIEActionEnum
    {
        Insert,
        Modify,
        Delete
    }

    public enum NIEActionResultEnum
    {
        Persisted,
        Discarded
    }

    public enum NIELogIndexStateEnum
    {
        CurrentPremodification
    }

    /// <summary>The log of what a business transaction did to one entity (NIE), with its version before the change.</summary>
    [BaseEntityMetaData(2)]
    public class NIELog : BaseEntity
    {
        public long BTLogId { get; set; }
        public string NIEClassName { get; set; }
        public long NIEId { get; set; }
        public int NIEVersionNumber { get; set; }
        public string NIENickname { get; set; }
        public NIEActionEnum Action { get; set; }
        public NIEActionResultEnum ActionResult { get; set; }
        public NIELogIndexStateEnum IndexState { get; set; }
        public bool IsRoot { get; set; }
    }
}
