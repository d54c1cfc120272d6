using Xunit;

// The WinForms tests show modal forms on one Xvfb display; keep them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
