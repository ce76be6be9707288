/*
 * Measurement unit algebra: conversion to another unit, and multiply or divide giving a new Unit
 * paired with the ConversionFactor to apply.
 */
using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.script.datatypes.valuemeasurement{
    public interface Unit{

        ConversionFactor getConversionFactorTo(Unit unit);
        Pair<Unit, ConversionFactor> multiply(Unit unit);
        Pair<Unit, ConversionFactor> divide(Unit unit);
        Unit inverse();
        bool isEmpty();
    }
}
