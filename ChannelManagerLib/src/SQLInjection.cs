namespace CommonFunction
{
    /// <summary>
    /// The SQL-injection check of ChannelManagerLib.clsCommonData (RemoveSQLInjectionChar) under
    /// the name ClsInterSTH and ClsDataBaseLog use.
    /// </summary>
    public class SQLInjection : ChannelManagerLib.clsCommonData
    {
    }
}
