/*
 * Declares one lookup that maps a Type to a factory type name string.
 */
using System;

namespace Privobex.Factories
{
    public interface IFactoryTypeProvider
    {
        string GetFactoryTypeName(Type t);
    }
}
