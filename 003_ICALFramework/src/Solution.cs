/*
 * Dispatches extraction events to registered handlers. There is one optional handler for each of
 * the document pre-extract and post-extract stages, and per-field handlers for post-analysis and
 * post-evaluate. Field handlers are looked up by the candidate list's name after it passes through
 * FieldNameMapping.GetInternalName. Each dispatch method does nothing when no handler matches.
 * Otherwise it starts a single shared stopwatch, calls the handler and, when a profiling logger is
 * set, logs the elapsed milliseconds. Handlers must be registered before the matching dispatch
 * call for it to have any effect.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Event.Document;
using ICAL.Framework.Event.Field;
using ICAL.Framework.Logger;
using ICAL.Framework.Util.Events;
using ICAL.Framework.Util.Mapping;
using System.Diagnostics;

namespace ICAL.Framework
{
  public class Solution
  {
    public const string AnyClass = "*";

    /// <summary>
    /// Shared by all four dispatch methods, which start it before the handler call and read it for
    /// the log message.
    /// </summary>
    private readonly Stopwatch watch = new Stopwatch();
    private IDocumentPostExtractEventHandler documentPostExtractHandler;
    private IDocumentPreExtractEventHandler documentPreExtractHandler;
    private FieldNameMapping fieldNameMapping = new FieldNameMapping();
    /// <summary>
    /// Field handlers are keyed by the name given at registration, and the dispatch methods look
    /// them up by the mapped internal name.
    /// </summary>
    private FieldEventHandlerRegistry<IFieldPostAnalysisEventHandler> fieldPostAnalysisEventHandlers = new FieldEventHandlerRegistry<IFieldPostAnalysisEventHandler>();
    private FieldEventHandlerRegistry<IFieldPostEvaluateEventHandler> fieldPostEvaluateEventHandlers = new FieldEventHandlerRegistry<IFieldPostEvaluateEventHandler>();
    /// <summary>
    /// When null, dispatches still run but no timings are written.
    /// </summary>
    protected ILogger profilingLogger;

    public Solution() { }

    /// <summary>
    /// The setter replaces the mapping that both field dispatch methods use to turn candidate list
    /// names into registry keys.
    /// </summary>
    public virtual FieldNameMapping FieldNameMapping { get { return fieldNameMapping; } set { fieldNameMapping = value; } }

    #region IDocumentPostExtractEventHandler

    // ICAL.Framework.Event.Document.IDocumentPostExtractEventHandler

    public void RegisterDocumentPostExtractEventHandler(IDocumentPostExtractEventHandler handler)
    {
      // Holds a single handler, so a later registration replaces the earlier one and passing null
      // turns post-extract dispatch off.
      documentPostExtractHandler = handler;
    }

    public void Document_PostExtract(IWorkdoc workdoc, string className = null)
    {
      if (documentPostExtractHandler != null)
      {
        watch.Start();

        if (workdoc != null)
        {
          // Block analysis runs before the handler so the handler sees analysed blocks; a null
          // workdoc skips the analysis but is still passed to the handler.
          workdoc.AnalyzeBlocks(3.0, 3.0);
        }

        documentPostExtractHandler.PostExtract(workdoc);

        if (profilingLogger != null)
        {
          // className appears only in this message, so its value does not affect which handler
          // runs.
          profilingLogger.Debug($"Document PostExtract ({className})  took {watch.ElapsedMilliseconds} ms");
          watch.Reset();
        }
      }
    }
    #endregion

    #region IDocumentPreExtractEventHandler

    // ICAL.Framework.Event.Document.IDocumentPreExtractEventHandler

    public void RegisterDocumentPreExtractEventHandler(IDocumentPreExtractEventHandler handler)
    {
      // Same single-slot rule as post-extract: re-registering replaces the earlier handler.
      documentPreExtractHandler = handler;
    }

    public void Document_PreExtract(IWorkdoc workdoc, string className = null)
    {
      if (documentPreExtractHandler != null)
      {
        watch.Start();

        // Unlike post-extract, no block analysis happens before this call.
        documentPreExtractHandler.PreExtract(workdoc);

        if (profilingLogger != null)
        {
          profilingLogger.Debug("Document PreExtract took " + watch.ElapsedMilliseconds + " ms");
          watch.Reset();
        }
      }
    }
    #endregion

    #region IFieldPostAnalysisEventHandler

    public void RegisterFieldPostAnalysisEventHandler(string fieldName, IFieldPostAnalysisEventHandler handler)
    {
      // The key should be the internal name, because dispatch looks handlers up with
      // FieldNameMapping.GetInternalName(candidateList.Name) and not with the raw name.
      fieldPostAnalysisEventHandlers.Register(fieldName, handler);
    }

    #endregion

    #region IFieldPostEvaluateEventHandler

    public void RegisterFieldPostEvaluateEventHandler(string fieldName, IFieldPostEvaluateEventHandler handler)
    {
      fieldPostEvaluateEventHandlers.Register(fieldName, handler);
    }

    public void Field_PostAnalysis(ICandidateList candidateList, IWorkdoc workdoc, string className = null)
    {
      // candidateList must not be null, since its Name is read before any check. Example: if the
      // mapping turns a list named "Total" into "InvoiceTotal", only a handler registered under
      // "InvoiceTotal" runs.
      var handler = fieldPostAnalysisEventHandlers.Get(FieldNameMapping.GetInternalName(candidateList.Name));
      if (handler != null)
      {
        watch.Start();

        handler.PostAnalysis(workdoc, candidateList);

        if (profilingLogger != null)
        {
          profilingLogger.Debug($"PostAnalysis({candidateList.Name}) took {watch.ElapsedMilliseconds} ms");
          watch.Reset();
        }
      }
    }

    public void Field_PostEvaluate(ICandidateList candidateList, IWorkdoc workdoc, string className = null)
    {
      // Same lookup as Field_PostAnalysis, but against the post-evaluate registry, so a field can
      // have different handlers for the two stages.
      var handler = fieldPostEvaluateEventHandlers.Get(FieldNameMapping.GetInternalName(candidateList.Name));
      if (handler != null)
      {
        watch.Start();

        handler.PostEvaluate(workdoc, candidateList);

        if (profilingLogger != null)
        {
          profilingLogger.Debug($"PostEvaluate({candidateList.Name}) took {watch.ElapsedMilliseconds} ms");
          watch.Reset();
        }
      }
    }

    #endregion
  }
}
