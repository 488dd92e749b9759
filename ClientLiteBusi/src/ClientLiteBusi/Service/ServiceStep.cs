/*
 * Tracks the state of individual service steps. Each ServiceStep holds a step method, its result,
 * a progress value and an execution order. Extension methods on List<ServiceStep> find a step by
 * its method and read or change those fields. Lookup takes the first match, so a duplicate entry
 * for the same method is never read or changed. Getters return null for an absent step, and
 * setters then do nothing.
 */
using System.Collections.Generic;
using System.Linq;

namespace ClientLiteBusi.Service
{
    public class ServiceStep
    {
        public Service.eServiceStepResult result { get; set; }
        public Service.eServiceStepMethod stepName { get; set; }
        public int progress { get; set; }
        public int executionOrder { get; set; }

        /// <summary>
        /// A new step starts as InProcess with progress 0; its execution order defaults to 100
        /// unless given.
        /// </summary>
        public ServiceStep(Service.eServiceStepMethod stepName_in, int executionOrder_in = 100)
        {
            stepName = stepName_in;
            result = Service.eServiceStepResult.InProcess;
            progress = 0;
            executionOrder = executionOrder_in;
        }
    }

    // Extension methods for List<ServiceStep>
    public static class ServiceStepTrackerExtensions
    {
        public static ServiceStep GetStep(this List<ServiceStep> tracker, Service.eServiceStepMethod stepName)
        {
            // A linear scan that returns null when no step has this method.
            return tracker.FirstOrDefault(s => s.stepName == stepName);
        }

        /// <summary>
        /// The nullable result lets callers tell an absent step apart from a step that holds a
        /// result.
        /// </summary>
        public static Service.eServiceStepResult? GetResult(this List<ServiceStep> tracker, Service.eServiceStepMethod stepName)
        {
            var step = tracker.GetStep(stepName);
            return step?.result;
        }

        public static int? GetProgress(this List<ServiceStep> tracker, Service.eServiceStepMethod stepName)
        {
            var step = tracker.GetStep(stepName);
            return step?.progress;
        }

        public static int? GetExecutionOrder(this List<ServiceStep> tracker, Service.eServiceStepMethod stepName)
        {
            var step = tracker.GetStep(stepName);
            return step?.executionOrder;
        }

        /// <summary>
        /// Silently ignores a method that has no step in the list.
        /// </summary>
        public static void SetResult(this List<ServiceStep> tracker, Service.eServiceStepMethod stepName, Service.eServiceStepResult result)
        {
            var step = tracker.GetStep(stepName);
            if (step != null)
                step.result = result;
        }

        public static void SetProgress(this List<ServiceStep> tracker, Service.eServiceStepMethod stepName, int progress)
        {
            var step = tracker.GetStep(stepName);
            if (step != null)
                step.progress = progress;
        }

        /// <summary>
        /// Changes only the stored value; the list is not reordered, so callers that need execution
        /// order must sort by it themselves.
        /// </summary>
        public static void SetExecutionOrder(this List<ServiceStep> tracker, Service.eServiceStepMethod stepName, int order)
        {
            var step = tracker.GetStep(stepName);
            if (step != null)
                step.executionOrder = order;
        }
    }
}
