using Xunit;

// The mod and Xamarin.Forms both keep static state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
