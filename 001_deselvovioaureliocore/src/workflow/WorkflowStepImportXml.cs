/*
 * A workflow step that hands an XmlDocument input to the configured Importer and returns the list
 * of objects the importer produced.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using de.selvovio.aurelio.core.importer;

namespace de.selvovio.aurelio.core.workflow
{
    public class WorkflowStepImportXml : WorkflowStep
    {

        /// <summary>
        /// Has no default, so it must be set through setImportService or ImportService before
        /// execute is called.
        /// </summary>
        private Importer importer;

        public object execute(object _object_, WorkflowContext workflowContext)
        {
            // A null input, or an input that is not an XmlDocument, throws before the importer is
            // called.
            if (_object_ == null)
                throw new Exception("input is null");

            if (!(_object_ is XmlDocument))
                throw new Exception("Wrong input data. Expected org.dom4j.document but got " + _object_.GetType());

            IList<object> result = importer.doImport(_object_);

            return result;
        }

        public Importer getImportService()
        {
            return importer;
        }

        public void setImportService(Importer xmlImporter)
        {
            this.importer = xmlImporter;
        }

        public Importer ImportService
        {
            get => getImportService();
            set => setImportService(value);
        }

    }
}
