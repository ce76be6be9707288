/*
 * Returns the ExportDescriptor that applies to a given object.
 */
namespace de.selvovio.aurelio.core.exporter{
    public interface ExportDescriptorFactory{

        ExportDescriptor getExportDescriptorFor(object o);
    }
}
