using De.Lantavo.Common;
using De.Lantavo.Common.Crypto;
using De.Lantavo.Common.Model;
using System;
using System.Globalization;

namespace De.Lantavo.Server
{
   /// <summary>
   /// Checks the password of an accounting item (the credential's identifier is the item's id) through the
   /// accounting manager, and creates the item's salt and secret pairs from its password.
   /// </summary>
   public class LantavoAccountingItemAuthenticationService : ILantavoAuthenticationService<LantavoAccountingItem>
   {
      private readonly ILantavoSaltGenerator _saltGenerator;
      private readonly ILantavoUserAccountingManagerBase _userAccountingManager;

      public LantavoAccountingItemAuthenticationService(ILantavoUserAccountingManagerBase userAccountingManager, ILantavoSaltGenerator saltGenerator)
      {
         _userAccountingManager = userAccountingManager ?? throw new ArgumentNullException(nameof(userAccountingManager));
         _saltGenerator = saltGenerator ?? throw new ArgumentNullException(nameof(saltGenerator));
      }

      /// <summary>
      /// Returns the item the credential names when it is not deleted and either has no password or the
      /// credential's password (or token) matches it; otherwise null.
      /// </summary>
      public LantavoAccountingItem Authenticate(ILantavoCredential credentials)
      {
         if (credentials == null)
            throw new ArgumentNullException(nameof(credentials));

         if (!int.TryParse(credentials.Identifier, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id))
            return null;

         var item = _userAccountingManager.GetAccountingItemById(id);
         if (item == null || item.IsDeleted)
            return null;

         if (item.ServerAuthenticationSecret == null)
            return item;

         credentials.SetDecryptedPassword(_userAccountingManager.MasterSecretServerProvider);
         return LantavoCryptoHelper.CheckSecret(item.ServerAuthenticationSecret, item.ServerAuthenticationSalt, credentials.Password)
            || LantavoCryptoHelper.CheckToken(credentials.Token, credentials.SessionSalt, credentials.SessionSalt2, item.ServerAuthenticationSecret)
            ? item
            : null;
      }

      /// <summary>
      /// Creates two separate salts and the server and client secrets of the item's password.
      /// </summary>
      public void CreateCredentials(LantavoAccountingItem entity)
      {
         if (entity == null)
            throw new ArgumentNullException(nameof(entity));

         entity.ServerAuthenticationSalt = _saltGenerator.GetSalt();
         entity.ServerAuthenticationSecret = LantavoCryptoHelper.CreateSecret(entity.ServerAuthenticationSalt, entity.Password);
         entity.ClientAuthenticationSalt = _saltGenerator.GetSalt();
         entity.ClientAuthenticationSecret = LantavoCryptoHelper.CreateSecret(entity.ClientAuthenticationSalt, entity.Password);
      }

      /// <summary>
      /// Returns true only when all four values are set.
      /// </summary>
      public bool CheckCredentials(LantavoAccountingItem entity)
      {
         if (entity == null)
            throw new ArgumentNullException(nameof(entity));

         return entity.ServerAuthenticationSalt != null && entity.ServerAuthenticationSecret != null && entity.ClientAuthenticationSalt != null && entity.ClientAuthenticationSecret != null;
      }
   }
}
