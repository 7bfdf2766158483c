using System;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Server
{
    /// <summary>
    /// An additional information about a <see cref="ILantavoInteraction"/> from client with <see cref="ILantavoClientCapabilities.CanScanToFile"/>.
    /// </summary>
    public class LantavoFileInteractionCard
    {
        /// <summary>
        /// Every property has a private setter, so a card cannot be changed after construction
        /// except through LantavoFileInteractionCardConstructor.
        /// </summary>
        public Guid ClientId { get; private set; }
        public Guid InteractionId { get; private set; }
        public Guid? CustomId { get; private set; }
        public LantavoInteractionCategory InteractionCategory { get; private set; }
        public bool DetectColor { get; private set; }
        public ILantavoFileInfoBasic FileInfoBasic { get; private set; }
        public Guid? TemplateId { get; private set; }

        /// <summary>
        /// Constructor. Initializes the class.
        /// </summary>
        /// <param name="clientId">Client Id</param>
        /// <param name="interactionId">Interaction Id</param>
        /// <param name="customId">Custom Id</param>
        /// <param name="interactionCategory">Scan interaction category (the only one supported for now...)</param>
        /// <param name="fileInfoBasic">The basic info about the file (Name, Path, TotalSizeInBytes), basically we need only the name to build the title for the submit dialog.</param>
        /// <param name="detectColor">true to detect the color of the destination images, false otherwise</param>
        /// <param name="templateId">Optional Template Id</param>
        public LantavoFileInteractionCard(Guid clientId, Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, 
            ILantavoFileInfoBasic fileInfoBasic, bool detectColor, Guid? templateId = null)
        {
            // Both constructors go through one shared initializer, so the null check on
            // fileInfoBasic applies to both.
            LantavoFileInteractionCardConstructor(clientId, interactionId, customId, interactionCategory, fileInfoBasic, detectColor, templateId);
        }

        /// <summary>
        /// Copy Constructor.
        /// </summary>
        /// <param name="interactionCard">Init values.</param>
        public LantavoFileInteractionCard(LantavoFileInteractionCard interactionCard)
        {
            // The source card is checked here because its properties are read before the shared
            // initializer would throw anything.
            if (interactionCard == null)
            {
                throw new ArgumentNullException(nameof(interactionCard));
            }

            // The copy shares the same FileInfoBasic reference as the source card; only the
            // reference is copied.
            LantavoFileInteractionCardConstructor(
                interactionCard.ClientId, 
                interactionCard.InteractionId, 
                interactionCard.CustomId, 
                interactionCard.InteractionCategory, 
                interactionCard.FileInfoBasic, 
                interactionCard.DetectColor, 
                interactionCard.TemplateId);
        }

        /// <summary>
        /// Initializes the class.
        /// </summary>
        /// <param name="clientId">Client Id</param>
        /// <param name="interactionId">Interaction Id</param>
        /// <param name="customId">Custom Id</param>
        /// <param name="interactionCategory">Scan interaction category (the only one supported for now...)</param>
        /// <param name="fileInfoBasic">The basic info about the file (Name, Path, TotalSizeInBytes), basically we need only the name to build the title for the submit dialog.</param>
        /// <param name="detectColor">true to detect the color of the destination images, false otherwise</param>
        /// <param name="templateId">Optional Template Id</param>
        public void LantavoFileInteractionCardConstructor(Guid clientId, Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory,
            ILantavoFileInfoBasic fileInfoBasic, bool detectColor, Guid? templateId)
        {
            // This method is public, so calling it on an existing card overwrites all of its
            // values.
            ClientId = clientId;
            InteractionId = interactionId;
            CustomId = customId;
            InteractionCategory = interactionCategory;
            // Only fileInfoBasic is required, and a null value throws before TemplateId and
            // DetectColor are assigned, leaving the earlier properties already set.
            FileInfoBasic = fileInfoBasic ?? throw new ArgumentNullException(nameof(fileInfoBasic));
            TemplateId = templateId;
            DetectColor = detectColor;
        }
    }
}
