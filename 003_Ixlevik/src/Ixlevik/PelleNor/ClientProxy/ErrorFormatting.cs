/*
 * Public wrapper that builds one ErrorDefinitionFile when constructed and passes each Format call
 * to it.
 */
namespace Ixlevik.PelleNor.ClientProxy
{
    public class ErrorFormatting
    {
        ErrorDefinitionFile m_definition;

        public ErrorFormatting()
        {
            m_definition = new ErrorDefinitionFile();
        }

        public Interfaces.FormattedServerError Format(ServerError error)
        {
            return m_definition.Format(error);
        }
    }
}
