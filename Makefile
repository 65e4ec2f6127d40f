# Builds the library, its example, its tests and the stand-ins in stubs/, and runs the tests or the
# example under Mono with those stand-ins.
STUBS = stubs/libptyserial.so stubs/libwinspool.drv.so
TESTS = tests/BCReaderLib.Tests/bin/Debug/net48
EXAMPLE = example/BCReaderExample/bin/Debug/net48
# Lets Mono open the stand-in scanner as a serial port and find winspool.drv's stand-in.
STANDINS = LD_PRELOAD=$(CURDIR)/stubs/libptyserial.so LD_LIBRARY_PATH=$(CURDIR)/stubs

.PHONY: build test run

build: $(STUBS)
	dotnet build --nologo -v q tests/BCReaderLib.Tests
	dotnet build --nologo -v q example/BCReaderExample

stubs/libptyserial.so: stubs/ptyserial.c
	gcc -Wall -shared -fPIC -o $@ $< -ldl

stubs/libwinspool.drv.so: stubs/winspool.c
	gcc -Wall -shared -fPIC -o $@ $<

test: build
	cd $(TESTS) && $(STANDINS) mono BCReaderLib.Tests.exe -noColor

# Starts the example with a stand-in scanner linked as COM3 in the example's working directory.
run: build
	cd $(EXAMPLE) && { socat pty,link=COM3,raw,echo=0 pty,link=scanner,raw,echo=0 & sleep 1; \
		$(STANDINS) mono BCReaderExample.exe; rc=$$?; kill $$!; exit $$rc; }
