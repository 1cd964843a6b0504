// The card, the TaxCore stand-in and the hosted LPFR are shared by the tests: run them one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
