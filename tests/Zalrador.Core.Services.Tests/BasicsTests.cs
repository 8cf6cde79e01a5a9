/*
 * Checks small helpers one at a time: the cache handler, phone-number and URL normalisation, and
 * the leads memory buffer. NewCache also builds the cache handler that each site in
 * CarContentTests uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Zalrador.Core.Services;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.FordCRM;
using Zalrador.Core.Services.Utils;

namespace Zalrador.Core.Services.Tests
{
    public class BasicsTests
    {
        /// <summary>
        /// Registers CacheHttpServices as scoped with a ten-minute server duration and resolves it
        /// from a new scope of a new provider, so every call yields a separate handler.
        /// </summary>
        internal static ICacheHandler NewCache()
        {
            var services = new ServiceCollection();
            services.AddMemoryCache();
            services.Configure<CacheServicesOptions>(o => o.CacheServerDurationInMinutes = 10);
            services.AddScoped<ICacheHandler, CacheHttpServices>();
            return services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<ICacheHandler>();
        }

        [Fact]
        public void Cache_SetGetRemoveByPrefixAndClear()
        {
            var cache = NewCache();
            // A fresh prefix keeps these keys apart from any other entry in the cache.
            var prefix = Guid.NewGuid().ToString("N");
            cache.Set(prefix + "_A", 1);
            cache.Set(prefix + "_B", 2);
            cache.Set("other_" + prefix, 3);
            Assert.Equal(2, cache.Get<int>(prefix + "_B"));

            cache.RemoveEntriesThatStartWithKeyPrefix(prefix + "_");
            // A removed key reads back as the default of int, 0, while a key that contains the
            // prefix without starting with it survives.
            Assert.Equal(0, cache.Get<int>(prefix + "_A"));
            Assert.Equal(3, cache.Get<int>("other_" + prefix));

            cache.Clear();
            // Clear also removes keys that match no prefix.
            Assert.Equal(0, cache.Get<int>("other_" + prefix));

            // Requests of their own (each its own cache handler) set entries at once: every key is kept.
            var start = new System.Threading.Barrier(4);
            // The select index t becomes each task's offset, and LongRunning gives each task its
            // own thread, so all four can reach the barrier together.
            var requests = Enumerable.Range(0, 4).Select(t => NewCache()).Select((request, t) => System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                start.SignalAndWait();
                // Stepping by 4 from t splits 0 to 99999 into four disjoint sets, e.g. task 1
                // writes 1, 5, 9 and so on, so each key is written exactly once.
                for (int i = t; i < 100000; i += 4)
                {
                    request.Set(prefix + "_P" + i, i);
                }
            }, System.Threading.Tasks.TaskCreationOptions.LongRunning)).ToArray();
            System.Threading.Tasks.Task.WaitAll(requests);
            // Keys set through four other handlers are read back through the first one, so the
            // test expects GetAllKeys to list entries whichever handler set them.
            var keys = new HashSet<string>(((CacheHttpServices)cache).GetAllKeys());
            Assert.All(Enumerable.Range(0, 100000), i => Assert.Contains(prefix + "_P" + i, keys));
        }

        [Fact]
        public void ExtensionMethods_WhatsAppPhoneNumber()
        {
            Assert.Equal("393331234567", "+393331234567".WhatsAppPhoneNumber());
            Assert.Equal("393331002003", "00393331002003".WhatsAppPhoneNumber());
            // A bare ten-digit number is expected to get the 39 prefix, as the plus and the
            // leading 00 are dropped above.
            Assert.Equal("393331002003", "3331002003".WhatsAppPhoneNumber());
        }

        [Fact]
        public void PhoneUtils_NormalisesMobileAndLandline_RefusesInvalid()
        {
            Assert.Equal("+393331234567", PhoneUtils.PhoneNumberE164("333 123 4567", out bool mobile));
            Assert.True(mobile);
            Assert.Equal("+390212345678", PhoneUtils.PhoneNumberE164("02 1234 5678", out bool landlineMobile));
            Assert.False(landlineMobile);
            // Too short to normalise: the E164 form gives null, while the Attempt variant hands
            // back the input.
            Assert.Null(PhoneUtils.PhoneNumberE164("12", out _));
            Assert.Equal("12", PhoneUtils.PhoneNumberE164Attempt("12"));
        }

        [Fact]
        public void UrlUtility_RemovesNamedParametersOnly()
        {
            var url = UrlUtility.RemoveQueryParameters("https://www.esempio.it/a?GCLID=1&q=2&fbclid=3", "gclid", "fbclid");
            // Parameter names match without regard to case (GCLID goes with gclid), and both sides
            // pass through Uri, so equivalent spellings of the address compare equal.
            Assert.Equal(new Uri("https://www.esempio.it/a?q=2"), new Uri(url));
        }

        [Fact]
        public void MemoryBuffer_AddIsInRemove_BufferIsACopy()
        {
            var buffer = new LeadsMemoryBufferService<string>();
            buffer.AddLeadToBuffer(1, "a");
            buffer.AddLeadToBuffer(1, "b");
            Assert.True(buffer.IsLeadInBuffer(1));
            // A second add for the same key keeps the first value.
            Assert.Equal("a", buffer.Buffer[1]);

            buffer.Buffer.Remove(1);
            // Buffer hands out a copy, so removing from it leaves the buffer itself unchanged.
            Assert.True(buffer.IsLeadInBuffer(1));

            buffer.RemoveLeadToBuffer(1);
            Assert.False(buffer.IsLeadInBuffer(1));
        }
    }
}
