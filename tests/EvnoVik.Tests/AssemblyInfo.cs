// The language (Loc.Instance) and the stand-in's state are shared by the whole process: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
