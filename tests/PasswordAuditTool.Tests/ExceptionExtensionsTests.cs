/*
 * Tests that HasException and FindInnerException search an exception's inner-exception chain by
 * type, and that FindInnerException returns the found instance itself.
 */
using System;
using Xunit;

// The service setting and Common's switches are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fenrirex.PasswordAuditTool.Tests
{
    public class ExceptionExtensionsTests
    {
        [Fact]
        public void FindsOnlyTheExactTypeAlongTheInnerExceptionChain()
        {
            var key = new InvalidApiKeyException("bad key");
            var e = new HashLookupException("outer", new FrameworkValidationException("middle", key));

            Assert.True(e.HasException<InvalidApiKeyException>());
            Assert.Same(key, e.FindInnerException<InvalidApiKeyException>());
            // Only the exact type counts, so asking for ValidationException finds nothing in this
            // chain.
            Assert.False(e.HasException<ValidationException>());
            Assert.Null(e.FindInnerException<WebRequestException>());
        }
    }
}
