using System;
using System.Collections.Specialized;
using Microsoft.Win32;
using DalteNex.GuiUtil;
using DalteNex.Util;
using Xunit;

namespace DalteNex.Tests.GuiUtil
{
    public class OptionTests
    {
        public class SampleSet : IOptionSet
        {
            public int Count = 3;
            public StringCollection Names = new StringCollection();
            public StringHash Table = new StringHash();
            [Secret] public string Password = "none";
        }

        private static RegistryKey AppKey()
        {
            return Registry.CurrentUser.CreateSubKey(@"Software\PriraTro, LLC\" + Product.Current.Name);
        }

        // The value stored under the hashed name in whichever secret key Option chose.
        private static string SecretStored(Option option)
        {
            string name = Parse.FromGuid(Hashing.MD5(option.FullName));
            using (RegistryKey policies = Registry.CurrentUser.CreateSubKey(@"Software\Policies\Microsoft"))
                foreach (string sub in policies.GetSubKeyNames())
                    using (RegistryKey key = policies.OpenSubKey(sub))
                        if (key.GetValue(name) != null)
                            return key.GetValue(name).ToString();
            return null;
        }

        [Fact]
        public void SavedValuesLoadBackAndSecretsAreSealed()
        {
            SampleSet saved = new SampleSet();
            saved.Count = 42;
            saved.Names.AddRange(new string[] { "a", "b c" });
            saved.Table["x"] = "1";
            saved.Password = "hunter2";
            foreach (string member in new string[] { "Count", "Names", "Table", "Password" })
                new Option(member, null, saved, member).Save();

            SampleSet loaded = new SampleSet();
            Option secret = null;
            foreach (string member in new string[] { "Count", "Names", "Table", "Password" })
            {
                Option option = new Option(member, null, loaded, member);
                option.Load();
                if (member == "Password")
                    secret = option;
            }

            Assert.Equal(42, loaded.Count);
            Assert.Equal(new string[] { "a", "b c" }, new[] { loaded.Names[0], loaded.Names[1] });
            Assert.Equal("1", loaded.Table["x"]);
            Assert.Equal("hunter2", loaded.Password);
            using (RegistryKey app = AppKey())
            {
                Assert.Equal("42", app.GetValue(typeof(SampleSet).FullName + ".Count"));
                Assert.Null(app.GetValue(secret.FullName));
            }
            string sealedText = SecretStored(secret);
            Assert.NotNull(sealedText);
            Assert.DoesNotContain("hunter2", sealedText);
        }

        [Fact]
        public void CorruptStoredValuesFallBackToDefaultAndAreDeleted()
        {
            SampleSet set = new SampleSet();
            Option count = new Option("Count", null, set, "Count");
            Option secret = new Option("Password", null, set, "Password");
            set.Password = "hunter2";
            secret.Save();
            string sealedText = SecretStored(secret);
            // Changing one nibble letter breaks the envelope's hash.
            string tampered = sealedText.Substring(0, sealedText.Length - 1) + (sealedText.EndsWith("Y") ? "F" : "Y");
            using (RegistryKey app = AppKey())
                app.SetValue(count.FullName, "not a number");
            string name = Parse.FromGuid(Hashing.MD5(secret.FullName));
            using (RegistryKey policies = Registry.CurrentUser.CreateSubKey(@"Software\Policies\Microsoft"))
                foreach (string sub in policies.GetSubKeyNames())
                    using (RegistryKey key = policies.OpenSubKey(sub, true))
                        if (key.GetValue(name) != null)
                            key.SetValue(name, tampered);

            set.Count = 7;
            count.Load();
            secret.Load();

            Assert.Equal(3, set.Count);
            Assert.Equal("none", set.Password);
            using (RegistryKey app = AppKey())
                Assert.Null(app.GetValue(count.FullName));
            Assert.Null(SecretStored(secret));
        }

        [Fact]
        public void OptionsLoadRegistersAndSavesUserOptionSets()
        {
            string widthsName = typeof(SmartFormOptions).FullName + ".SavedWidths";
            StringHash stored = new StringHash();
            stored["Form1"] = "500";
            using (RegistryKey app = AppKey())
                app.SetValue(widthsName, stored.ToSerializableString());

            Options.Load();
            SmartFormOptions set = (SmartFormOptions)Options.GetOptionSet(typeof(SmartFormOptions));
            Assert.Equal(6, Options.GetOptionsInSet(set).Count);
            Assert.Equal("500", set.SavedWidths["Form1"]);

            set.SavedWidths["Form1"] = "640";
            Options.Save();
            using (RegistryKey app = AppKey())
                Assert.Equal("640", StringHash.FromSerializableString((string)app.GetValue(widthsName))["Form1"]);
        }
    }
}
