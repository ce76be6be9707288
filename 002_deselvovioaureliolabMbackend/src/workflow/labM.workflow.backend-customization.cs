/*
 * Defines two workflow steps that return their input object. WorkflowStepSubstitute walks a list
 * input and calls Substitute on the Fields of each Record, changing the records in place.
 * WorkflowStepRefreshConnections finds the instance's ConnectivityService and aborts the workflow
 * if there is none. Otherwise it stops, refreshes and restarts all connections.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using de.selvovio.aurelio.core.workflow;
using System.Collections;
using System.ServiceProcess;
using de.selvovio.aurelio.core;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.connectivity;
using System.Xml.Schema;
using System.Resources;
using de.selvovio.aurelio.core.windows.service;


namespace de.selvovio.aurelio.labM.backend.workflow
{    
    partial class WorkflowStepSubstitute : WorkflowStep
    {
        public String Find { get; set; }
        public Value ReplaceWith { get; set; }

        public object execute(object _object_, WorkflowContext workflowContext)
        {
            // Any other input is returned untouched, including a List<Record>, because IList<T> is
            // not covariant and does not match IList<object>.
            if (_object_ is IList<object>)
            {
                IList<Object> list = (IList<Object>)_object_;
                foreach (Object o in list)
                {
                    // Elements that are not Records are skipped without error.
                    if (o is Record)
                    {
                        Record record = (Record)o;
                        if (record.Fields != null)
                        {
                            Substitute(record.Fields);
                        }
                    }
                }                
            }
            // The same reference is returned, so later steps see the substituted fields.
            return _object_;
        }
    }

    class WorkflowStepRefreshConnections : WorkflowStep
    {
        public object execute(object _object_, WorkflowContext workflowContext)
        {
            // The as cast gives null when no service is found or when the returned object is not a
            // ConnectivityService, and both cases lead to the abort below.
            ConnectivityService service = workflowContext.getInstance().getServiceThatImplements(typeof(ConnectivityService)) as ConnectivityService;
            if (service == null)
            {
                throw new WorkflowAbortedException(new LocalizedErrorMessage("AU-WF-RC-E001", "No connectivity service available"));
            }
            service.requestStopAllConnections();
            service.refreshConnections();
            service.startAllConnections();
            return _object_;
        }
    }
}
