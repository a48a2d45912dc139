using System;

namespace QuataTro.Licensing
{
    /// <summary>
    /// Product and component ids carried by licenses. The vendor's values are not in the code
    /// base; these are fixed ids of this build, so licenses issued for the vendor's ids do not match.
    /// </summary>
    public static class LicenseGlobals
    {
        public static readonly Guid AwsGuid = new Guid("16F15B23-5611-471C-A4FE-4C711672FDF4");
        public static readonly Guid LDAPConnector = new Guid("171E5567-FE84-47C5-99EA-C15A806488AA");
        public static readonly Guid DraftViewerGuid = new Guid("6AC764F2-AA0A-43EA-BAAC-B4909179281A");
        public static readonly Guid DraftMultiUserGuid = new Guid("4372521D-CE73-4265-9113-D1909F32394E");
        public static readonly Guid ElravoDraftSEGuid = new Guid("C0CD5189-021E-46EC-B5A6-638B249C4DD1");
        public static readonly Guid XmlExport = new Guid("7201CAD2-4642-46FB-9F8A-210467DD149D");
        public static readonly Guid XlsxExport = new Guid("33F51382-6618-48D3-806C-33992D5E2B96");
        public static readonly Guid CommercialUse = new Guid("610C2F00-6502-4C1F-9AB2-8BC239221FDA");
    }
}
