/*
 * Holds an email's recipient, subject and message text; it has no behavior.
 */
namespace LeerDirectorio
{
    class Email
    {
        #region ParametrosEntrada

        public string message { get; set; }
        public string to { get; set; }
        public string subject { get; set; }

        #endregion ParametrosEntrada
    }
}
