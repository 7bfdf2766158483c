/*
 * Authenticates users and prepares their stored credentials: Authenticate passes the credential to
 * the user accounting manager, CreateCredentials derives salted secrets from the user's password,
 * and CheckCredentials reports whether all of those values are present.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Crypto;
using De.Lantavo.Common.Model;
using System;

namespace De.Lantavo.Server
{
   public class LantavoUserAuthenticationService : ILantavoAuthenticationService<LantavoUser>
   {
      private readonly ILantavoSaltGenerator _saltGenerator;
      private readonly ILantavoUserAccountingManagerBase _userAccountingManager;

      public LantavoUserAuthenticationService(ILantavoUserAccountingManagerBase userAccountingManager, ILantavoSaltGenerator saltGenerator)
      {
         _userAccountingManager = userAccountingManager ?? throw new ArgumentNullException(nameof(userAccountingManager));
         _saltGenerator = saltGenerator ?? throw new ArgumentNullException(nameof(saltGenerator));
      }

      public LantavoUser Authenticate(ILantavoCredential credentials)
      {
         if (credentials == null)
            throw new ArgumentNullException(nameof(credentials));

         return _userAccountingManager.GetAuthenticatedUser(credentials);
      }

      public void CreateCredentials(LantavoUser entity)
      {
         if (entity == null)
            throw new ArgumentNullException(nameof(entity));

         // Server and client each get their own salt from separate GetSalt calls; each salt is
         // stored before its secret is derived, because CreateSecret reads it back from the
         // entity.
         entity.ServerAuthenticationSalt = _saltGenerator.GetSalt();
         entity.ServerAuthenticationSecret = LantavoCryptoHelper.CreateSecret(entity.ServerAuthenticationSalt, entity.Password);
         entity.ClientAuthenticationSalt = _saltGenerator.GetSalt();
         entity.ClientAuthenticationSecret = LantavoCryptoHelper.CreateSecret(entity.ClientAuthenticationSalt, entity.Password);
      }

      public bool CheckCredentials(LantavoUser entity)
      {
         if (entity == null)
            throw new ArgumentNullException(nameof(entity));

         // Only checks that all four salt and secret values are non-null; it does not recompute or
         // compare them.
         return entity.ServerAuthenticationSalt != null && entity.ServerAuthenticationSecret != null && entity.ClientAuthenticationSalt != null && entity.ClientAuthenticationSecret != null;
      }
   }
}
