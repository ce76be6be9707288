/*
 * Decides per field name whether that field should be shrunk.
 */
using System;
using de.selvovio.aurelio.core.script;

namespace de.selvovio.aurelio.core.connectivity.highlevel.freeform{
    public interface ShrinkPolicy{
        
        bool shouldShrink(String fieldName);
    }
}
