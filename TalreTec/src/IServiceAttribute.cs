/*
 * Describes a named service marker with a registration hook; ServiceAttribute marks classes, keeps
 * an optional name that defaults to null, and does nothing on register.
 */
namespace TalreTec;

using System;

public interface IServiceAttribute
{
    string Name { get; }

    void OnRegister(object container);
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ServiceAttribute : Attribute, IServiceAttribute
{
    public string Name { get; }

    public void OnRegister(object container) { }

    public ServiceAttribute(string name = null)
    {
        this.Name = name;
    }
}
