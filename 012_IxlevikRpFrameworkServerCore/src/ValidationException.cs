/*
 * Reports a validation error as a ServerException. It is built with a fixed text, from a message
 * id with arguments, or by copying the message and trace of a schema validation exception.
 */
using Ixlevik.RpFramework.Metaschema;

namespace Ixlevik.RpFramework.Server.Core
{
	public class ValidationException : ServerException
	{
		public ValidationException()
		{
			m_text = "Validation Error";
		}

        public ValidationException(string i_id, params object[] i_args)
            : base(i_id, i_args)
        {
        }

		public ValidationException(Ixlevik.RpFramework.Metaschema.SchemaValidationException i_ex)
		{
			m_text = i_ex.Message;
			m_trace = i_ex.StackTrace;
		}
	}
}
