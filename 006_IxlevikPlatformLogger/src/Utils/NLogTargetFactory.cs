/*
 * Creates or reuses one NLog MethodCallTarget named "methodCallTarget", which passes each log
 * event to a static method as seven layout-rendered arguments.
 */
using NLog;
using NLog.Targets;
using NLog.Config;
using NLog.Layouts;

namespace Ixlevik.Platform.Logger.Utils
{
	public class NLogTargetFactory
	{
        #region Methods

        public static NLog.Targets.Target CreateMethodInvocationTarget(string i_className, string i_methodName)
        {
            // Look if there is already a method call target
            string targetName = "methodCallTarget";
            // Only the first call's class and method names take effect. Later calls return the
            // existing target unchanged, whatever names they pass.
            MethodCallTarget methodCallTarget = NLogActionsWrapper.FindTargetByName(targetName) as MethodCallTarget;

            if (methodCallTarget == null)
            {
                // If not found create a new one
                methodCallTarget = new MethodCallTarget();

                methodCallTarget.ClassName = i_className;
                methodCallTarget.MethodName = i_methodName;

                // The argument order matches the LogMessageEventArgs constructor: logger, level,
                // message, date, thread id, thread name, channel. The channel comes from the
                // event's "Channel" property, which IxRecorderLogger.writeChannelMessage sets, and
                // renders empty for events without it.
                methodCallTarget.Parameters.Add(new MethodCallParameter("${logger}"));
                methodCallTarget.Parameters.Add(new MethodCallParameter("${level}"));
                methodCallTarget.Parameters.Add(new MethodCallParameter("${message}"));
                methodCallTarget.Parameters.Add(new MethodCallParameter("${longdate}"));
                methodCallTarget.Parameters.Add(new MethodCallParameter("${threadid}"));
                methodCallTarget.Parameters.Add(new MethodCallParameter("${threadname}"));
                methodCallTarget.Parameters.Add(new MethodCallParameter("${event-context:item=Channel}"));

                methodCallTarget.Name = targetName;

                LogManager.Configuration.AddTarget(targetName, methodCallTarget);
                LogManager.Configuration.Reload();
            }

            return methodCallTarget;
        }

        #endregion
    }
}
