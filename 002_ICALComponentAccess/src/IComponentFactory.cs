/*
 * Declares a dual, COM-visible entry point that takes untyped object handles and returns typed
 * wrappers for projects, document classes, workdocs, fields and candidate lists, plus the shared
 * utilities object.
 */
using System;

using System.Runtime.InteropServices;

namespace ICAL.ComponentAccess
{
    [Guid("7C29B27D-327B-458C-BB3C-51644F80054E")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IComponentFactory
    {
        IProject GetProject(object theProject);
        IDocClass GetDocClass(object theDocClass);
        IWorkdoc GetWorkdoc(object workdoc);
        IField GetField(object field);
        ICandidateList GetCandidateList(object candidateList, string name = null);
        IComponentUtils GetComponentUtils();
    }
}
