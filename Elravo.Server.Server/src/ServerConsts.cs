/*
 * Server-wide constants: a string holding a record name and a fixed Guid.
 */
namespace Elravo.Server.Server {
    using System;
    
    
    public static class ServerConsts {
        
        public const string UserRecord = "UserRec";
        
        public static readonly Guid ServerGuidPropGuid = new Guid("9394E2AF-AB54-46F3-A2BF-0B6BA57943C0");
    }
}
