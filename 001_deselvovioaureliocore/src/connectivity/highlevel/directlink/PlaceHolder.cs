/*
 * A node with a parent and an emptiness check that renders itself as an XmlElement under a parent
 * element, given an index and count.
 */
using System.Xml;

namespace de.selvovio.aurelio.core.connectivity.highlevel.directlink{
    public interface PlaceHolder{
        XmlElement getXmlElement(XmlElement parentElement, int index, int count);
        bool isEmpty();
        PlaceHolder getParent();
    }
}
