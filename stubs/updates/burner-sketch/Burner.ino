// Stand-in for the burner's sketch on the update server: the program only reads the version after FirmwareVersionBytes.
const byte FirmwareVersionBytes[] = {
    2, 3
};
