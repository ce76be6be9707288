/*
 * A workflow step that writes a GraphViz rendering of its input to the log at error level and
 * passes the input on unchanged.
 */
using System;
using System.Collections;
using log4net;

using de.selvovio.aurelio.core.util.reflection;
using de.selvovio.aurelio.core;

namespace de.selvovio.aurelio.core.workflow
{
    public class WorkflowStepGraphViz : WorkflowStep
    {
        static readonly ILog logger = LogManager.GetLogger(typeof(WorkflowStepGraphViz));

        public Object execute(Object _object_, WorkflowContext workflowContext)
        {
            // A collection is rendered element by element; anything else is rendered as one
            // object.
            if (_object_ is ICollection)
            {
                ICollection collection = (ICollection) _object_;
                foreach(Object o in collection)
                {
                    logger.Error(GraphVizUtil.toGraphViz(o));
                }
            }
            else
            {
                logger.Error(GraphVizUtil.toGraphViz(_object_));
            }
            return _object_;
        }
    }
}
