/*
 * Describes one function argument: its name, the Type its value should have, and whether it may be
 * left out. The two-parameter constructor makes a required argument, and all fields stay public
 * and writable.
 */
using System;

namespace de.selvovio.aurelio.core.script.functions
{
    public class FunctionArgumentDescriptor
    {
        #region Properties
        public Type pExpectedType;
        public string sName = "";
        public bool isOptional;
        #endregion

        #region Ctor
        // fuer Optionale Argumente
        public FunctionArgumentDescriptor(string name, Type clazz, bool isOptional)
        {
            sName = name;
            pExpectedType = clazz;
            this.isOptional = isOptional;
        }

        // FunctionArgumentDescriptor wenn es keine optinalen Argumente gibt
        public FunctionArgumentDescriptor(string name, Type clazz)
        {
            sName = name;
            pExpectedType = clazz;
            isOptional = false;
        }
        #endregion
    }
}
